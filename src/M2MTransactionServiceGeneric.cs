/*
 * Validates a PayLink transfer from a merchant terminal to a receiver number, sends it through
 * PWMSCommunicator, and guards it with a shadow-balance hold. ValidateRequest loads and checks the
 * merchant and terminal into currentMerchant and currentTerminal, and ValidateRequestParam checks
 * the receiver number. CallPWMSHost then runs the activity check, reads tip and fee from the
 * additional data fields, checks the shadow-balance limit, signs and sends the request, and copies
 * the reply onto the response. Any failure after the limit check (a thrown send, a null reply or
 * an unsuccessful reply) calls ShadowBalanceFailTahweel, which passes along the isShadowUpdated
 * flag that the limit check stored.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.BalanceManagement;
using Common.Message.CubeMessages.PayLink;
using Common.Message.Framework.core;
using Common.Message.IntegrationMessages.PWMS;
using Framework.Core;
using Framework.Manager;
using MeezaDigitalIntegrationAdapter.QRParser;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// The fields below are filled in during one pass through the flow, so an instance holds the
    /// merchant, terminal and hold flag of the request it is currently handling.
    /// </summary>
    public class M2MTransactionService<T, R> : PayLinkOperationBase<T, R> where T : SendM2MReq, new() where R : SendM2MRes, new()
    {
        /// <summary>
        /// Set by ValidateRequest. CallPWMSHost skips the shadow-balance limit check when this is
        /// still null.
        /// </summary>
        private Merchant currentMerchant;
        private Terminal currentTerminal;
        /// <summary>
        /// Written by both CheckShadowBalanceLimit and ShadowBalanceFailTahweel from their results.
        /// It is how the release learns whether the limit check updated the shadow balance.
        /// </summary>
        private bool isShadowUpdated;

        /// <summary>
        /// Always true, so this operation opts in to the base class's system-mode check.
        /// </summary>
        protected override bool CheckSystemMode
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure. Each failure throws a
        /// business exception with its own MwServerConstants code, so callers can tell which rule
        /// failed.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            if (requestParameter == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }

            // Convert.ToDecimal throws FormatException when MerchantId is not numeric, before any
            // lookup result is checked.
            currentMerchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);
            if (currentMerchant == null || !currentMerchant.IsTerminalsActive)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchantId);
            }

            if (!IsValidMerchantAppName(currentMerchant))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }

            currentTerminal = TerminalDBHelper.GetTerminalByTerminalId(Convert.ToDecimal(requestParameter.TerminalId));
            // Only a terminal with Status 0 and SuspendTahweel off is accepted. A null lookup
            // result fails here as well.
            if (currentTerminal == null || currentTerminal.Status != 0 || currentTerminal.SuspendTahweel)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidTerminal);
            }

            // Zero and negative amounts are both rejected.
            if (requestParameter.Amount <= 0)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidAmount);
            }

            // Only the EGP currency code is accepted; the blank check just turns null or empty
            // into the same error.
            if (string.IsNullOrWhiteSpace(requestParameter.Currency) || requestParameter.Currency != SOLRANEXConstants.EGPCurrencyCode)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidCurrency);
            }

            // Merchants without an SVA account are refused with the MerchantM2MTransaction code.
            if (!currentMerchant.IsSVAAccount)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantM2MTransaction);
            }
        }

        /// <summary>
        /// The receiver number is required, at most 100 characters, and may not be only whitespace.
        /// Unlike ValidateRequest, this throws a system exception.
        /// </summary>
        protected override void ValidateRequestParam(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.RecieverNumber) || requestParameter.RecieverNumber.Length > 100)
                throw new SOLRANEXSystemException("Invalid RecieverNumber.");
        }

        protected override void CallPWMSHost(T requestParameter, R responseParameter)
        {
            // The activity check uses requestMerchant and requestTerminal rather than the
            // currentMerchant and currentTerminal loaded here, and it checks the PayLink channel.
            CheckActivityMerchantAndTerminal activityCheck = new CheckActivityMerchantAndTerminal();
            CheckActivityMerchantAndTerminalRes activityResult = activityCheck.ExecuteOperation(new CheckActivityMerchantAndTerminalReq
            {
                CurrentMerchant = requestMerchant,
                CurrentTerminal = requestTerminal,
                CheckForChannel = TransactionChannel.PayLink
            });

            if (!activityResult.IsValid)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.inactiveMerchantOrTerminal, CUBELang.English));
            }

            // Reads the channel of transaction type 7, the same TxnTypeId used for the
            // shadow-balance calls. If the parse fails, transactionChannel keeps its default
            // value.
            string channelValue = CacheManager.Instance.TransactionTypesList
                .Where(x => x.TransactionTypeId == 7)
                .Select(x => x.TransactionChannel)
                .FirstOrDefault()
                .ToString();
            TransactionChannel transactionChannel;
            Enum.TryParse(channelValue, out transactionChannel);

            decimal tipAmount = 0;
            decimal feeAmount = 0;
            string externalReference;
            // Tip and fee come from the additional data fields, and both stay 0 when there are
            // none.
            CheckAdditionalFields(requestParameter, out tipAmount, out feeAmount, out externalReference);
            // They are written back onto the request so that both CheckShadowBalanceLimit and any
            // later ShadowBalanceFailTahweel convert the same tip and fee amounts.
            requestParameter.FeesAmount = feeAmount;
            requestParameter.TipAmount = tipAmount;

            if (currentMerchant != null)
            {
                // Runs before anything is sent. A failed limit check throws here, so the host is
                // never called.
                CheckShadowBalanceLimit(requestParameter, currentMerchant);
            }

            // The "0" format writes the support-services merchant id with no decimal places.
            M2MRequest m2mRequest = new M2MRequest
            {
                ChannelId = CubePwmsChannelId,
                MID = merchantChannel.MerchantIdForSupportServices.ToString("0"),
                TID = requestParameter.TerminalId,
                Amount = requestParameter.Amount,
                To = requestParameter.RecieverNumber,
                AdditionalDataFields = requestParameter.AdditionalDataFields
            };

            // The hash covers amount, MID, TID and channel id only. The amount is hashed as its N2
            // text in the current culture; for example, 1500 becomes "1,500.00" under an en-US
            // culture.
            Dictionary<string, string> hashParameters = new Dictionary<string, string>();
            hashParameters.Add(SecureHashKeys.Amount.ToString(), m2mRequest.Amount.ToString("N2"));
            hashParameters.Add(SecureHashKeys.MID.ToString(), m2mRequest.MID);
            hashParameters.Add(SecureHashKeys.TID.ToString(), m2mRequest.TID);
            hashParameters.Add(SecureHashKeys.ChannelId.ToString(), m2mRequest.ChannelId.ToString());
            string hashData = SecureHashGenerator.ComposeData(hashParameters);
            m2mRequest.SecureHash = SecureHash.GenerateSecureHash(hashData, CubePwmsSecretKey);

            // ExternalRequest is serialized after SecureHash is set, so the hash appears in the
            // recorded request.
            ExternalRequest = JsonConvert.SerializeObject(m2mRequest);
            M2MResponse m2mResponse;
            try
            {
                m2mResponse = PWMSCommunicator.Instance.SendRequest<M2MResponse>(m2mRequest, PWMSCommunicatorActions.M2MTransfer, RequestLanguage);
            }
            catch
            {
                // No reply from the wallet system: the held shadow balance is given back.
                ShadowBalanceFailTahweel(requestParameter);
                throw;
            }
            // A null reply is treated as a connection error, and the shadow balance is released
            // before throwing.
            if (m2mResponse == null)
            {
                ShadowBalanceFailTahweel(requestParameter);
                throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
            }
            ExternalResponse = JsonConvert.SerializeObject(m2mResponse);

            // PWMSTxnId is recorded only when the host id parses as an int; other values leave it
            // unchanged.
            if (!string.IsNullOrWhiteSpace(m2mResponse.PWMSTxnId))
            {
                int pwmsTxnId;
                if (int.TryParse(m2mResponse.PWMSTxnId, out pwmsTxnId))
                {
                    PWMSTxnId = pwmsTxnId;
                }
            }

            // On failure the host's Success flag and message are passed straight through, and the
            // hold is released. On success nothing is released.
            if (!m2mResponse.Success)
            {
                ShadowBalanceFailTahweel(requestParameter);
                responseParameter.Success = m2mResponse.Success;
                responseParameter.Message = m2mResponse.Message;
            }
            else
            {
                responseParameter.Message = "Approved";
                // The 12-digit date and time are taken from the local server clock, not from the
                // host reply.
                responseParameter.TxnDate = DateTime.Now.ToString("yyMMddHHmmss");
                responseParameter.Success = true;
                responseParameter.ExternalTxnId = m2mResponse.ExternalTxnId;
                responseParameter.PWMSTxnId = Convert.ToInt64(m2mResponse.PWMSTxnId);
            }
        }

        /// <summary>
        /// Asks ValidateShadowBalance to undo the shadow-balance effect of this transfer. It sends
        /// the same amount, tip, fee, terminal and type 7 as CheckShadowBalanceLimit, plus the
        /// isShadowUpdated flag, and stores the flag that comes back.
        /// </summary>
        private void ShadowBalanceFailTahweel(T requestParameter)
        {
            // All amounts are converted to piasters with the EGP decimal fraction before they are
            // sent as strings.
            int decimalFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SOLRANEXConstants.EGPCurrencyCode));
            ValidateShadowBalance shadowBalance = new ValidateShadowBalance();
            ValidateShadowBalanceRes shadowResult = shadowBalance.ShadowBalanceFail(new ValidateShadowBalanceReq
            {
                CurrentMerchant = requestMerchant,
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                TerminalId = requestParameter.TerminalId,
                TxnTypeId = 7,
                IsShadowUpdated = isShadowUpdated,
                TipAmount = AmountConverter.ConvertToPiaster(requestParameter.TipAmount, decimalFraction).ToString(),
                FeeAmount = AmountConverter.ConvertToPiaster(requestParameter.FeesAmount, decimalFraction).ToString(),
                CurrencyId = Convert.ToInt32(SOLRANEXConstants.EGPCurrencyCode)
            });
            isShadowUpdated = shadowResult.IsShadowUpdated;
        }

        /// <summary>
        /// Runs the shadow-balance limit check for amount, tip and fee as type 7. A failed check
        /// throws with the message from ValidateShadowBalance.
        /// </summary>
        private void CheckShadowBalanceLimit(T requestParameter, Merchant merchant)
        {
            int decimalFraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SOLRANEXConstants.EGPCurrencyCode));
            ValidateShadowBalance shadowBalance = new ValidateShadowBalance();
            ValidateShadowBalanceRes shadowResult = shadowBalance.ShadowBalanceCheckLimit(new ValidateShadowBalanceReq
            {
                CurrentMerchant = requestMerchant,
                TxnAmount = AmountConverter.ConvertToPiaster(requestParameter.Amount, decimalFraction).ToString(),
                TerminalId = requestParameter.TerminalId,
                TxnTypeId = 7,
                TipAmount = AmountConverter.ConvertToPiaster(requestParameter.TipAmount, decimalFraction).ToString(),
                FeeAmount = AmountConverter.ConvertToPiaster(requestParameter.FeesAmount, decimalFraction).ToString(),
                CurrencyId = Convert.ToInt32(SOLRANEXConstants.EGPCurrencyCode)
            }, false, false);
            // The flag is stored before Success is checked, so it is recorded even when the check
            // fails.
            isShadowUpdated = shadowResult.IsShadowUpdated;
            if (!shadowResult.Success)
            {
                throw new SOLRANEXBusinessException(shadowResult.ErrorMessage);
            }
        }

        /// <summary>
        /// Walks the additional data fields and returns tip and fee as decimals. It also builds a
        /// "#"-prefixed reference from the remaining known fields; this reference stays null when
        /// no field is set.
        /// </summary>
        private void CheckAdditionalFields(SendM2MReq request, out decimal tipAmount, out decimal feeAmount, out string exReqReference)
        {
            tipAmount = 0;
            feeAmount = 0;
            exReqReference = null;

            if (request.AdditionalDataFields == null)
                return;

            AdditionalDataFieldTemplate template = new AdditionalDataFieldTemplate();
            foreach (FeesField field in request.AdditionalDataFields)
            {
                // Blank values are ignored. When a name appears more than once, the last non-blank
                // value wins.
                bool hasValue = !string.IsNullOrWhiteSpace(field.Value);

                if (field.Name.Equals(QRConstants.BillNumber) && hasValue)
                    template.BillNumber = field.Value;
                if (field.Name.Equals(QRConstants.MobileNumber) && hasValue)
                    template.MobileNumber = field.Value;
                if (field.Name.Equals(QRConstants.StoreLabel) && hasValue)
                    template.StoreLabel = field.Value;
                if (field.Name.Equals(QRConstants.LoyaltyNumber) && hasValue)
                    template.LoyaltyNumber = field.Value;
                if (field.Name.Equals(QRConstants.ReferenceLabel) && hasValue)
                    template.ReferenceLabel = field.Value;
                if (field.Name.Equals(QRConstants.CustomerLabel) && hasValue)
                    template.CustomerLabel = field.Value;
                if (field.Name.Equals(QRConstants.TerminalLabel) && hasValue)
                    template.TerminalLabel = field.Value;
                if (field.Name.Equals(QRConstants.PurposeOfTransaction) && hasValue)
                    template.PurposeOfTransaction = field.Value;
                // The value is parsed with the invariant culture, so "5.5" gives 5.5 whatever the
                // server locale is; a non-numeric value throws FormatException.
                if (field.Name.Equals(QRConstants.Tips) && hasValue)
                    tipAmount = AmountConverter.FormatToDecimalAmount(Convert.ToDecimal(field.Value, CultureInfo.InvariantCulture), 2);
                if (field.Name.Equals(QRConstants.ConvenienceFee) && hasValue)
                    feeAmount = AmountConverter.FormatToDecimalAmount(Convert.ToDecimal(field.Value, CultureInfo.InvariantCulture), 2);
            }

            // A reference is produced only when the composed template has at least one sub-item
            // and non-blank text.
            ILVItem composedItem = Parser.ComposeAdditionalDataFieldTemplate(template);
            if (composedItem.SubItems != null && composedItem.SubItems.Any() && !string.IsNullOrWhiteSpace(composedItem.ToString()))
            {
                exReqReference = "#" + composedItem.Value;
            }
        }

        /// <summary>
        /// Accepts only when the ProductId request header matches the bank's configured
        /// MerchantAppName, ignoring case. A null merchant, a blank header or a blank setting all
        /// give false.
        /// </summary>
        private bool IsValidMerchantAppName(Merchant merchant)
        {
            if (merchant != null)
            {
                string merchantAppName = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MerchantAppName, merchant.BankId);
                // HttpContext.Current is read directly, so this method depends on running inside
                // an ASP.NET request.
                string productId = HttpContext.Current.Request.Headers[MwServerConstants.ProductId];
                if (!string.IsNullOrWhiteSpace(merchantAppName) && !string.IsNullOrWhiteSpace(productId) && productId.ToLower() == merchantAppName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
