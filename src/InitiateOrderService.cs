/*
 * Creates a pay-link order on the invoice cloud host for a merchant terminal. CallINVCHost first
 * checks the terminal's node link, merchant and terminal activity, the currency and any VPOS
 * setup, throwing a business exception at the first failure. It then works out which channels the
 * order may offer (card, mVisa, Tahweel) and derives the payment method from them. Next it fills
 * defaults for amount, reference, payment count and expiry, and sends a signed
 * InitiateOrderExternalReq. The JSON of the request and of the response is kept in ExternalRequest
 * and ExternalResponse. A host failure is reported through Success and Message, not thrown. The
 * method reads requestMerchant, requestTerminal, merchantChannel and bankId, which are set outside
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using Newtonsoft.Json;
using SOLRANEX.LookupManagement;
using SOLRANEX.Security;
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Common.Exceptions;

namespace SOLRANEX.PayLinkManagement
{
    public class InitiateOrderService : InitiateOrderService<InitiateOrderReq, InitiateOrderRes>
    {

    }
    public class InitiateOrderService<T, R> : PayLinkOperationBase<T, R>
              where T : Common.Message.CubeMessages.PayLink.InitiateOrderReq, new()
              where R : Common.Message.CubeMessages.PayLink.InitiateOrderRes, new()
    {
        protected override bool CheckSystemMode
        {
            get
            {
                return true;
            }
        }

        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // The terminal's node must be linked to this merchant; no match ends the request with
            // an invalid terminal error before any other check.
            var node = SOLRANEX.DBHelper.TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(requestTerminal.NodeId, requestMerchant.MerchantRefId);

            if (node is null)
                throw new SOLRANEXBusinessException(InvoiceCloudCommunicatorErrorsConstants.InvalidInitiateOrderTerminalId);

            // A missing bank configuration is replaced by a default instance, so the later VPOS
            // and e-commerce flags read as their defaults instead of failing on null.
            var bankConfig = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.GetValueOrDefault()) ?? new BankConfiguration();
            if (merchantChannel.IsTerminalsActive == false)
            {
                throw new SOLRANEXBusinessException(InvoiceCloudCommunicatorErrorsConstants.MerchantIsInactive);
            }


            var isTerminalActive = requestTerminal.Status == ((int)MerchantStatusLookUp.Active);
            if (!isTerminalActive)
            {
                throw new SOLRANEXBusinessException(InvoiceCloudCommunicatorErrorsConstants.TerminalIsInactive);
            }
            // The currency id must be positive and present in the cached currency list. A zero or
            // unknown id is refused before the amount conversion below uses it.
            if (requestParameter.Currency <= 0 ||
                !(CacheManager.Instance.CurrencyList.Any(s => s.Id == requestParameter.Currency)))
            {
                throw new SOLRANEXBusinessException(InvoiceCloudCommunicatorErrorsConstants.InvalidInitiateOrderCurrency);
            }
            // VPOS terminals need a terminal config with pay links on, plus VPOS enabled on both
            // the merchant and the bank configuration.
            if (requestTerminal.TerminalTypeId == (int)TerminalTypes.VPOS)
            {
                var vposConfig = SOLRANEX.DBHelper.VposTerminalConfigDBHelper.GetVposTerminalConfig(requestTerminal.NodeId);
                if ((vposConfig == null || !vposConfig.PaylinkEnabled) || !requestMerchant.VPOSEnabled || !bankConfig.VPOSEnabled)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidVPOSConfiguration);
                }
            }


            bool tahweel = false, mvisa = false;
            // Card is offered only when the terminal is active and card-capable, the bank
            // configuration has e-commerce on with at least one of ICS, NPS or NPG, and the
            // merchant channel allows cards.
            var isCardEnabled = requestTerminal.Status == ((int)MerchantStatusLookUp.Active)
                && requestTerminal.IsCard && bankConfig.IsEcommerce && (bankConfig.IsEcommerce_ICS || bankConfig.IsEcommerce_NPS || bankConfig.IsEcommerce_NPG) && merchantChannel.IsAllowCard;


            var bank = BankDBHelper.GetBank(requestMerchant.BankId.GetValueOrDefault());
            // mVisa needs an account id, the channel flag, the terminal flag and an existing bank
            // row. Tahweel needs a wallet account id and both of its flags.
            var ismVisaEnabled = (merchantChannel.mVisaAccountId != null && merchantChannel.IsmVisa && requestTerminal.IsMVisa && bank != null);
            var isTahweelEnabled = (merchantChannel.WalletAccountId != null && merchantChannel.IsTahweel && requestTerminal.IsTahweel);
            if (ismVisaEnabled || isTahweelEnabled)
            {
                // Static terminals are judged on their own flags and suspensions. Other terminals
                // are judged on their linked DigQR terminal, which must also be active. A
                // non-static terminal with no DigQR link, or whose linked terminal is not found,
                // keeps both flags false.
                if (requestTerminal.TerminalTypeId == (int)TerminalTypes.STATIC)
                {
                    mvisa = requestTerminal.Status == ((int)MerchantStatusLookUp.Active) && ismVisaEnabled && !requestTerminal.SuspendmVisa && requestTerminal.Status == ((int)MerchantStatusLookUp.Active);
                    tahweel = requestTerminal.Status == ((int)MerchantStatusLookUp.Active) && isTahweelEnabled && !requestTerminal.SuspendTahweel && requestTerminal.Status == ((int)MerchantStatusLookUp.Active);
                }
                else if (requestTerminal.DigQRNodeId != null)
                {
                    var digQRTerminal = TerminalDBHelper.GetTerminal(requestTerminal.DigQRNodeId.Value);
                    if (digQRTerminal != null)
                    {
                        mvisa = requestTerminal.Status == ((int)MerchantStatusLookUp.Active) && digQRTerminal.Status == ((int)MerchantStatusLookUp.Active) && ismVisaEnabled && !digQRTerminal.SuspendmVisa && digQRTerminal.IsMVisa;
                        tahweel = requestTerminal.Status == ((int)MerchantStatusLookUp.Active) && digQRTerminal.Status == ((int)MerchantStatusLookUp.Active) && isTahweelEnabled && !digQRTerminal.SuspendTahweel && digQRTerminal.IsTahweel;
                    }
                }
            }

            // In Prod, a UPG channel replaces both wallet flags with the UPG account's settings,
            // overriding every check above.
            if (Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Prod.ToString())
            {
                if (merchantChannel.IsUPG)
                {
                    var upgAccountData = UPGAccountDataDBHelper.GetUPGAccountData(merchantChannel.UPGAccountId);
                    tahweel = upgAccountData.IsMeezaDigitalEnabled;
                    mvisa = upgAccountData.IsmVisaEnabled;
                }

            }
            var decimalFraction = CurrencyManagement.GetDecimalFraction(requestParameter.Currency);
            // A positive AmountTrxn replaces Amount with its value converted by the currency's
            // decimal fraction; otherwise Amount is sent as given.
            if (requestParameter.AmountTrxn > 0)
                requestParameter.Amount = AmountConverter.ConvertFromPiaster(Convert.ToDecimal(requestParameter.AmountTrxn), decimalFraction);
            // A non-blank MerchantReference overrides whatever BillerRefNumber was sent.
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantReference))
                requestParameter.BillerRefNumber = requestParameter.MerchantReference;
            // Any wallet flag plus card gives PayLink, a wallet flag without card gives
            // TahweelPayLink, card alone gives CardPayLink, and nothing at all throws. For
            // example, mvisa true, tahweel false and card false gives TahweelPayLink. The third
            // test is reached only with both wallet flags false, so it reduces to isCardEnabled.
            if ((tahweel || mvisa) && isCardEnabled)
            {
                requestParameter.PaymentMethod = (int)PaymentMethodLookUp.PayLink;
            }
            else if ((tahweel || mvisa) && !isCardEnabled)
            {
                requestParameter.PaymentMethod = (int)PaymentMethodLookUp.TahweelPayLink;
            }
            else if (isCardEnabled && (!tahweel || !mvisa))
            {
                requestParameter.PaymentMethod = (int)PaymentMethodLookUp.CardPayLink;
            }
            else
            {
                throw new SOLRANEXBusinessException(InvoiceCloudCommunicatorErrorsConstants.InvalidInitiateOrderRequest);
            }

            // A payment count of zero is taken as one.
            if (requestParameter.MaxNumberOfPayment == 0)
                requestParameter.MaxNumberOfPayment = 1;
            // In Prod an empty expiry defaults to one day after local now, formatted as
            // yyyyMMddHHmm; outside Prod an empty expiry stays empty. A given expiry has A, M, P
            // (either case) and spaces trimmed from both ends, so "1230 PM" becomes "1230".
            if (Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Prod.ToString() && string.IsNullOrWhiteSpace(requestParameter.ExpiryDateTime))
                requestParameter.ExpiryDateTime = DateTime.Now.AddDays(1).ToString("yyyyMMddHHmm");
            else if (!string.IsNullOrWhiteSpace(requestParameter.ExpiryDateTime))
                requestParameter.ExpiryDateTime = requestParameter.ExpiryDateTime.Trim(new char[] { 'A', 'M', ' ', 'P', 'a', 'm', 'p', });
            var INVCRequest = new InitiateOrderExternalReq()
            {
                Amount = requestParameter.Amount,
                BillerRefNumber = requestParameter.BillerRefNumber,
                CallBackURL = requestParameter.CallBackUrl,
                Currency = requestParameter.Currency,
                ExpiryDateTime = requestParameter.ExpiryDateTime,
                MerchantId = requestMerchant.MerchantId,
                NotificationMethod = requestParameter.NotificationMethod,
                NotificationValue = requestParameter.NotificationValue,
                PayerName = requestParameter.PayerName,
                TerminalId = requestTerminal.TerminalId,
                PaymentMethod = requestParameter.PaymentMethod,
                MerchantName = requestMerchant.MerchantName,
                TerminalPublicKey = requestTerminal.WT_PublicKey,
                IsCubeRequest = true,
                MaxNumberOfPayment = requestParameter.MaxNumberOfPayment,
                IsCard = isCardEnabled,
                IsmVisa = mvisa,
                IsTahweel = tahweel,
                PayerAddress = requestParameter.PayerAddress,
                PreferredDate = requestParameter.PreferredDate,
                OrderPaymentStatus = requestParameter.OrderPaymentStatus,
                Description = requestParameter.Message,
                BankURL = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BankURL, bankId),
                MerchantPayLinkUrl = requestMerchant.MerchantPayLinkUrl,
                IsFromQRLink = requestParameter.IsFromQRLink

            };
            // Signing sets TxnDateTime and hmac. So it must come after every field is filled and
            // before serializing, so that ExternalRequest records the signed request.
            INVCRequest = AddSecureHashToRequest(INVCRequest);
            ExternalRequest = JsonConvert.SerializeObject(INVCRequest);

            var INVCResponse = InvoiceCloudCommunicator.Instance.SendRequest<InitiateOrderExternalRes>(INVCRequest, InvoiceCloudCommunicatorServices.InitiateOrder, this.RequestLanguage);
            ExternalResponse = JsonConvert.SerializeObject(INVCResponse);

            // A host failure is returned as an unsuccessful response with the host's message,
            // leaving the order fields empty.
            if (!INVCResponse.Success)
            {
                responseParameter.Success = false;
                responseParameter.Message = INVCResponse.Message;
            }
            else
            {
                responseParameter.OrderId = INVCResponse.OrderId;
                responseParameter.OrderURL = INVCResponse.OrderURL;
                responseParameter.OrderRefId = INVCResponse.OrderRefId;
                responseParameter.ISOQR = INVCResponse.ISOQR;
                responseParameter.Success = true;
            }
        }

        /// <summary>
        /// Stamps the request with local time as yyMMddHHmmss. It signs only that time, the
        /// terminal id and the merchant id with the INV secret key, so the other fields are not
        /// covered by the hmac. Format "0" writes MerchantId with no decimal places.
        /// </summary>
        private static InitiateOrderExternalReq AddSecureHashToRequest(InitiateOrderExternalReq request)
        {
            request.TxnDateTime = DateTime.Now.ToString("yyMMddHHmmss");
            var dictionary = new Dictionary<string, string>()
            {
                {InvoiceCloudCommunicatorConstants.TxnDateTime, request.TxnDateTime },
                {InvoiceCloudCommunicatorConstants.TerminalId, request.TerminalId.ToString()},
                {InvoiceCloudCommunicatorConstants.MerchantId, request.MerchantId.ToString("0")},
            };
            request.hmac = InvoiceCloudCommunicator.Instance.GenerateRequestSecureHash(dictionary, InvoiceCloudCommunicatorConstants.INVSecretKey);
            return request;

        }

    }
}
