/*
 * Decides which payment methods a pay link page may offer for the merchant, terminal and channel
 * that PayLinkOperationBase supplies, and fills the response with them and with display and key
 * data. Unless the request is a QR uni order, it first validates MoMo Pay amounts: commission,
 * whole-number rules and, for split orders, the sub-merchant legs. Each failed check throws a
 * business exception. It then works out the DigQR flags (Tahweel, mVisa, MoMo Pay) from bank
 * configuration and terminal, and combines them with card availability into one PaymentMethod.
 * Success is set only at the end, so any throw leaves it at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Core;
using Common.Constants;
using Common.Constants.Resources;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using SOLRANEX.DBHelper;
using SOLRANEX.TerminalManagement;
using SOLRANEX.UserManagement;
using Framework.Manager;
using Common.Exceptions;
using SOLRANEX.MerchantManagement;
using SOLRANEX.Security;
using Common.DbPropertyLayer;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckPaymentMethodService<T, R> : PayLinkOperationBase<T, R>
        where T : CheckPaymentMethodReq, new()
        where R : CheckPaymentMethodRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            bool isDigQREnabled = false;
            bool isTahweelMerchant = false;
            bool isVisaMerchant = false;
            bool isMoMoPayMerchant = false;
            bool isMoMoPaySubMerchants;

            // MoMo Pay is offered only in the DEV environment, for a merchant flagged for MoMo Pay
            // that has an account id; the setting is compared with the name that DEV's value
            // prints.
            if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.DEV.ToString() && requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId != null)
            {
                isMoMoPaySubMerchants = true;
            }
            else
            {
                isMoMoPaySubMerchants = false;
            }
            isMoMoPayMerchant = isMoMoPaySubMerchants;
            // Only reports inactivity; the method goes on and can still return payment methods.
            responseParameter.IsMerchantOrTerminalInactive=(!merchantChannel.IsTerminalsActive ||  requestTerminal.Status != (int)TerminalStatus.Active);

            // QR uni orders skip every amount and sub-merchant check down to the end of this
            // block.
            if(requestParameter.IsQRUniOrder == false) { 
            // A master MoMo Pay account must come with a sub-merchant list; with none, or an empty
            // one, it is rejected.
            if (requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId != null && (requestParameter?.MomoPaySubMerchantsData?.SubMerchantsData?.Any() != true))
            {
                var account = MomoPayAccountDbHelper.GetMomoPayAccount((long)requestMerchant.MomoPayAccountId);
                if (account.IsMaster == true)
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            if (requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId != null)
            {
                if (requestParameter.TotalCommissionAmount > 0)
                {
                    // TotalCommissionAmount is in hundredths of Amount: for Amount "50" the limit
                    // is 5000, so a commission of 5000 is rejected and 4999 passes. A commission
                    // of zero or less skips the check.
                    if (requestParameter.TotalCommissionAmount >= decimal.Parse(requestParameter.Amount) * 100)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidCommissionAmount);
                    }
                }
            }

            bool isNotAllowedForPTS;
            // A missing or unreadable setting parses as false, which allows fractional amounts.
            bool.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.NotAllowedForPts, bankId), out isNotAllowedForPTS);
            if (isNotAllowedForPTS == true)
            {
                int currencyCode = Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency(requestMerchant.BankId.GetValueOrDefault()).ParamValue);
                int fraction = CurrencyManagement.GetDecimalFraction(currencyCode);
                // The remainder after whole units catches fractions: "10.50" gives 0.50 and is
                // rejected, while "10.00" gives 0 and passes.
                if (decimal.Parse(requestParameter.Amount) % 1 > 0)
                {
                    responseParameter.InvalidPtsAmount=(true);
                    throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
                }
            }

            if (requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId != null && requestParameter.MomoPaySubMerchantsData?.SubMerchantsData?.Any() == true)
            {
                decimal subMerchantsAmount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.Amount);
                decimal deliveryAmount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.DeliveryAmount);
                decimal logisticFees = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.LogisticFees);
                decimal discount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.Discount); //adding discount
                // The order total must equal the legs' amounts plus delivery, logistic fees and
                // discount, with commission excluded: legs of 30 and 15 with delivery 5 and
                // nothing else need Amount "50".
                if (decimal.Parse(requestParameter.Amount) != subMerchantsAmount + deliveryAmount + logisticFees + discount)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                }

                if (discount > decimal.Parse(requestParameter.Amount))
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
                }
                //throw error in case the same merchant added twice or more.
                int uniqueMerchantCount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Select(x => x.MerchantId).Distinct().Count();
                // Ids are compared as strings: "7", "7", "9" gives two distinct ids against three
                // legs and is rejected.
                if (uniqueMerchantCount != requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Count)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.RepeatedMerchants);
                }

                //validate master and legs merchants.
                var masterMerchant = MomoPayAccountDbHelper.GetMomoPayAccount((long)requestMerchant.MomoPayAccountId);
                // The master account itself may not be a delivery, commission, logistic or
                // discount account.
                if (masterMerchant.IsDelivery == true || masterMerchant.IsCommission == true || masterMerchant.IsLogisticFees == true || masterMerchant.IsDiscount == true)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayData);
                }
                // Leg accounts are looked up for the whole bank, and the first of each kind is
                // used; delivery and commission accounts must always exist, logistic and discount
                // ones only when the legs carry those amounts.
                List<MomoPayAccount> legAccounts = MomoPayAccountDbHelper.solranex_GetAllLegMerchantsInBank(bankId.GetValueOrDefault());
                var deliveryAccount = legAccounts.FirstOrDefault(x => x.IsDelivery == true);
                if (deliveryAccount == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidDeliveryMerchantForSubMerchant);
                }

                var commissionAccount = legAccounts?.FirstOrDefault(x => x.IsCommission == true);
                if (commissionAccount == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.CommissionMerchantNotExist);
                }
                var LogisticAccount = legAccounts?.FirstOrDefault(x => x.IsLogisticFees == true);
                if (LogisticAccount == null && logisticFees > 0)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.LogisticMerchantNotExist);
                }

                //adding discount
                var discountAccount = legAccounts?.FirstOrDefault(x => x.IsDiscount == true);
                if(discountAccount == null && discount > 0)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.DiscountMerchantNotExist);
                }

                foreach (MomoPaySubMerchantData subMerchantData in requestParameter.MomoPaySubMerchantsData.SubMerchantsData)
                {
                    // With whole units required, each leg's amount, delivery, commission and
                    // logistic fees must also be whole.
                    if (isNotAllowedForPTS)
                    {
                        if (subMerchantData.Amount % 1 > 0 || subMerchantData.DeliveryAmount % 1 > 0 || subMerchantData.CommissionAmount % 1 > 0 ||subMerchantData.LogisticFees  % 1 > 0)
                        {
                            responseParameter.InvalidPtsAmount=(true);
                            throw new SOLRANEXBusinessException(MwServerConstants.NotAlowedForFractionalAmount);
                        }
                    }

                    // Leg ids arrive as text; long.Parse throws on a non-numeric or empty id.
                    long merchantId = long.Parse(subMerchantData.MerchantId);
                    long terminalId = long.Parse(subMerchantData.TerminalId);
                    // Each leg's merchant and terminal must be accepted by
                    // TerminalMerchantDBHelper for the merchant's bank.
                    if (!TerminalMerchantDBHelper.MomoPayValidateMerchantWithMasterMerchant(merchantId, terminalId, (long)requestMerchant.BankId))
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.InvalidMomoPayData);
                    }
                }

                //validate commission.
                decimal totalSubMerchantCommissionAmount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.CommissionAmount * 100);
                // Leg commissions are in whole units and the total in hundredths: legs of 1.25 and
                // 0.75 give 125 + 75 = 200, which must equal TotalCommissionAmount exactly.
                if (totalSubMerchantCommissionAmount != requestParameter.TotalCommissionAmount)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidCommissionAmount);
                }

                //validate logistic.
                decimal totalLogisticFees = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.LogisticFees * 100);
                // Same scaling as commission: logistic fees of 2.5 on one leg need
                // TotalLogisticFees 250.
                if (totalLogisticFees != requestParameter.TotalLogisticFees)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidLogisticFees);
                }

                //validate discount.
                decimal totalDiscount = requestParameter.MomoPaySubMerchantsData.SubMerchantsData.Sum(x => x.Discount * 100);
                // Discounts scale the same way, so a total of 300 matches legs with discounts of 1
                // and 2.
                if (totalDiscount != requestParameter.TotalDiscounts)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidDiscounts);
                }
                // Reached only when every leg check passed.
                responseParameter.IsMomoPaySubMerchantsActive=(true);
                }
            }

            // Without a bank id no payment method, logo, name or currency is set, and
            // PaymentMethod keeps its default.
            if (requestMerchant.BankId != null)
            {

                Common.DbPropertyLayer.Bank bank = BankDBHelper.GetBank((long)requestMerchant.BankId);
                // Read from CacheManager's cache by bank id.
                BankConfiguration bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.GetValueOrDefault());
                responseParameter.BankUSSD=(bankConfiguration?.USSD);
                // For an e-commerce terminal the DigQR flags follow the bank configuration and the
                // terminal alone; Tahweel also needs the terminal not to have suspended it.
                if ((((requestTerminal.TerminalTypeId == (int)TerminalTypeIdentifier.Ecommerce) &&
                    (requestTerminal.IsTahweel == true || requestTerminal.IsMVisa == true) && (bankConfiguration.DigQR_IsmVisa == true || bankConfiguration.DigQR_IsTahweel == true)))
                    )
                {
                    isTahweelMerchant = (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && requestTerminal.IsTahweel) && !requestTerminal.SuspendTahweel; //check if payment via DigQR is activated and the terminal type.
                    isVisaMerchant = (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && requestTerminal.IsMVisa); //check if payment via DigQR is activated and the terminal type.

                }
                else if ((requestTerminal.TerminalTypeId != (int)TerminalTypeIdentifier.Ecommerce) &&
                    (requestTerminal.IsTahweel == true || requestTerminal.IsMVisa == true) && (bankConfiguration.DigQR_IsmVisa == true || bankConfiguration.DigQR_IsTahweel == true))
                {
                    // Other terminals depend on their DigQR node terminal, which must also enable
                    // the method and not suspend it; a missing node leaves both flags false. With
                    // no node id, GetValueOrDefault looks up id 0.
                    Common.DbPropertyLayer.Terminal digqrPosNode = TerminalDBHelper.GetTerminal(requestTerminal.DigQRNodeId.GetValueOrDefault());
                    if (digqrPosNode != null)
                    {
                        isTahweelMerchant = (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && requestTerminal.IsTahweel && digqrPosNode.IsTahweel && !digqrPosNode.SuspendTahweel); //check if payment via DigQR is activated and the terminal type.
                        isVisaMerchant = (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && requestTerminal.IsMVisa && digqrPosNode.IsMVisa && !digqrPosNode.SuspendmVisa); //check if payment via DigQR is activated and the terminal type.

                    }
                }

                // In DEV, a UPG channel replaces both flags with those of its UPG account,
                // overriding the terminal-based results.
                if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.DEV.ToString() && merchantChannel.IsUPG)
                {
                    Common.DbPropertyLayer.UPGAccountData upgAccountData = UPGAccountDataDBHelper.GetUPGAccountData(merchantChannel.UPGAccountId);
                    isTahweelMerchant = upgAccountData.IsMeezaDigitalEnabled;
                    isVisaMerchant = upgAccountData.IsmVisaEnabled;
                }


                // The response flags are written only when one DigQR method is on; otherwise they
                // keep their defaults.
                if (isTahweelMerchant || isVisaMerchant || isMoMoPayMerchant)
                {
                    isDigQREnabled = true;
                    responseParameter.IsmVisa = isVisaMerchant;
                    responseParameter.IsTahweel = isTahweelMerchant;
                    responseParameter.IsMoMoPay = isMoMoPayMerchant;
                }
                // Card or cash needs a card terminal and a bank with e-commerce or POS enabled.
                bool isCardOrCash = (requestTerminal.IsCard && (bankConfiguration.IsEcommerce || bankConfiguration.IsPos));
                // DigQR and card together give All, either alone gives DigQR or CardOrCash, and
                // neither gives NONE.
                if (isDigQREnabled && isCardOrCash == true)
                {
                    //both DigQR and card is allowed.
                    responseParameter.PaymentMethod=(PLPaymentMethod.All);
                }
                else if (isDigQREnabled == true)
                {
                    //DigQR only is allowed.
                    responseParameter.PaymentMethod=(PLPaymentMethod.DigQR);
                }
                else if (isCardOrCash == true)
                {
                    //Card/Cash only is allowed.
                    responseParameter.PaymentMethod=(PLPaymentMethod.CardOrCash);
                }
                else
                {
                    //No Method?
                    responseParameter.PaymentMethod=(PLPaymentMethod.NONE);
                }

                // Logos go out as base64 data URIs that always declare a GIF media type, whatever
                // format the bytes hold.
                if (bank != null && bank.Logo != null)
                {

                    //for logo
                    responseParameter.MerchantBankLogo=(string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(bank.Logo)));

                }
                if (bankConfiguration != null && bankConfiguration.LightBoxLogo != null)
                {

                    //for lightbox
                    responseParameter.MerchantBankLightBoxLogo=(string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(bankConfiguration.LightBoxLogo)));

                }
                // The Arabic name is used only for an Arabic request with a non-blank Arabic name;
                // since ar, Ar, AR and Arabic all equal 1, any of them counts.
                responseParameter.MerchantName=((RequestLanguage == CUBELang.AR && !string.IsNullOrWhiteSpace(requestMerchant.MerchantNameAr)) ? requestMerchant.MerchantNameAr : requestMerchant.MerchantName);
                if (isCardOrCash == true)
                {
                    // Card data (public key, 3-D Secure and Benefit flags) is returned only when
                    // card or cash is allowed.
                    responseParameter.TerminalPublicKey=(requestTerminal.WT_PublicKey);
                    // Pay by card from the web is marked only for e-commerce and mobile shop
                    // terminals.
                    if (requestTerminal.TerminalTypeId == (int)TerminalTypeIdentifier.Ecommerce || requestTerminal.TerminalTypeId == (int)TerminalTypeIdentifier.MobileShop)
                    {
                        responseParameter.IsValidPayByCardFromWeb=(true);
                    }
                    responseParameter.Is3DS = merchantChannel.Enforce3DSecure;
                    responseParameter.IsBenefit = merchantChannel.IsBenefit;
                }
                // A merchant without a settlement id looks up id 0; currency is set only when a
                // row is found.
                Common.DbPropertyLayer.MerchantSettlement merchantSettlement = MerchantSettlementDBHelper.GetMerchantSettlement(requestMerchant.SettlementId.GetValueOrDefault());
                if (merchantSettlement != null)
                {
                    responseParameter.MerchantCurrency=(merchantSettlement.SettCurrency);
                }
            }
            if (requestMerchant != null)
            {
                responseParameter.IsAnonymousSecureHash = requestMerchant.IsLBAnonymousSecureHash;
                responseParameter.IsAnonymousSecureHashVersionTwo = requestMerchant.IsLBAnonymousSecureHashVersionTwo;
                // The stored key is decrypted with RC4DataEncryption before it goes into the
                // response.
                responseParameter.MerchantSecureKey=(RC4DataEncryption.DecryptData(requestMerchant.MerchantSecureKey));
                // Format "0" writes the account id as digits with no separators; with no account
                // it is null.
                responseParameter.MomoAccountNumber=requestMerchant?.MomoPayAccountId?.ToString("0");
            }
            responseParameter.PaymentMobileNumber=(requestParameter.PaymentMobileNumber);
            responseParameter.Domain=(requestTerminal.WT_Domain);
            responseParameter.IsPayOnDelivery = requestTerminal.IsPayOnDelivery;
            responseParameter.MerchantLogo=(requestMerchant.Logo != null ? string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(requestMerchant.Logo)) : null);
            responseParameter.Success = true;
        }
    }
}
