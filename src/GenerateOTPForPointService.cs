/*
 * Requests a one-time password for a loyalty-points payment from the host that the merchant's bank
 * uses for points. Card fields are validated, and the PAN is masked whenever the request is
 * serialized for logging. ExecuteInternal resolves the points host and the merchant's touch point
 * sub-merchant, then sets up a MessagesAdapter with the merchant, terminal and channel context. It
 * sends the card details and the total amount, then parses the JSON reply for the OTP reference
 * number and request id. Missing configuration, a missing sub-merchant, an unreadable reply or a
 * reply whose success flag is false each raise an exception.
 */
namespace SOLRANEX.PayLinkManagement
{
    using DBHelper;
    using Common.Constants;
    using Common.Exceptions;
    using Framework.Core;
    using System;
    using System.Linq;
    using HostsCommunicatorEngine;
    using Common.DbPropertyLayer;
    using SOLRANEX.Adapters;
    using Common.Message.IntegrationMessages.RENMETECTouchPoints;
    using Common.Message.IntegrationMessages;
    using SOLRANEX.Utilities;
    using Newtonsoft.Json;
    using Common.Message.CubeMessages;
    using Common.Message.CubeMessages.PayLink;

    /// <summary>
    /// Generate OTP For Point
    /// </summary>
    public class GenerateOTPForPointService : GenerateOTPForPointService<GenerateOTPForPointReq, GenerateOTPForPointRes> { }

    /// <summary>
    /// Generate OTP For Point
    /// </summary>
    public class GenerateOTPForPointService<T, R> : PayLinkOperationBase<T, R>
        where T : GenerateOTPForPointReq, new()
        where R : GenerateOTPForPointRes, new()
    {
        /// <summary>
        /// Check if Required Fields Are Available Or Not
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            // Missing values are added to the inherited errors list instead of being thrown one by
            // one. TipAmount is optional and not checked.
            if (string.IsNullOrWhiteSpace(requestParameter.PAN))
            {
                this.errors.Add(MwServerConstants.PAN);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.CardHolderName))
            {
                this.errors.Add(MwServerConstants.CardHolderName);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.DateExpiration))
            {
                this.errors.Add(MwServerConstants.DateExpiration);
            }

            if (string.IsNullOrWhiteSpace(requestParameter.AmountTrxn))
            {
                this.errors.Add(MwServerConstants.AmountTrxn);
            }
        }

        /// <summary>
        /// Get the request as string to log
        /// </summary>
        protected override string GetRequestForLog(T requestParameter)
        {
            // The PAN is swapped for its masked form only while the request is serialized, then
            // the real value is put back so later processing uses the full card number.
            string maskedPAN = string.Empty;
            string pan = requestParameter.PAN;

            if (!string.IsNullOrWhiteSpace(requestParameter.PAN))
            {
                maskedPAN = requestParameter.PAN.MaskCard();
                requestParameter.PAN = maskedPAN;
            }

            string log = JsonConvert.SerializeObject(requestParameter);
            requestParameter.PAN = pan;

            return log;
        }

        /// <summary>
        /// Execute the operation and handeling
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The bank must name a host for points; otherwise PointNotConfigureInBank is raised.
            BankConfiguration bankConfiguration = Framework.Manager.CacheManager.Instance.GetBankConfiguration(this.requestMerchant.BankId.GetValueOrDefault());
            if (!bankConfiguration.HostRefIdForPoints.HasValue)
            {
                throw new MwServerSystemException(MwServerConstants.PointNotConfigureInBank);
            }

            // The host is matched by HostRefId among the hosts loaded in MWServer; no match raises
            // HostNotExist.
            HostsCommunicator host = MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(s => s.HostRefId == bankConfiguration.HostRefIdForPoints.Value);
            if (host == null)
            {
                throw new MwServerSystemException(MwServerConstants.HostNotExist);
            }            

            string subMerchantId = null;
            string subMerchantName = null;
            // Sub-merchant id and name come from the merchant's touch point account.
            if (this.requestMerchant.TouchPointAccountId.HasValue)
            {
                TouchPointAccount touchPointAccount = DBHelper.TouchPointAccountDBHelper.GetTouchPointAccount(this.requestMerchant.TouchPointAccountId.Value);
                subMerchantId = touchPointAccount?.SubMerchantId;
                subMerchantName = touchPointAccount?.SubMerchantName;
            }

            // A merchant without an account, or an account with either value blank, is rejected
            // with InValidHostForPoint.
            if (string.IsNullOrWhiteSpace(subMerchantId) || string.IsNullOrWhiteSpace(subMerchantName))
            {
                throw new SOLRANEXSystemException(MwServerConstants.InValidHostForPoint);
            }

            // The adapter is built for the host's message type and format. Its context is set
            // before ConvertToExternalRequest runs. StoreId takes the host's TPEncryptionKey, and
            // AdditionalData pairs the host's TP merchant with the sub-merchant.
            MessagesAdapter messagesAdapter = MessagesAdapter.CreateAdapter(host.MessageType, host.MessageFormat);
            messagesAdapter.IsWebRequest = true;
            messagesAdapter.TransactionMerchant = this.requestMerchant;
            messagesAdapter.TransactionTerminal = this.requestTerminal;
            messagesAdapter.MerchantChannel = this.merchantChannel;
            messagesAdapter.TransactionTypeId = EnvironmentSettings.RenmetecTouchPointTrxType;
            messagesAdapter.StoreId = host.TPEncryptionKey;
            SharedReq sharedReq = new SharedReq
            {
                merchantId = host.TPMerchantId,
                merchantName = host.TPMerchantName,
                subMerchantId = subMerchantId,
                subMerchantName = subMerchantName
            };
            messagesAdapter.AdditionalData = sharedReq;

            // The amount sent is the transaction amount plus the tip, both parsed as whole
            // numbers. For example, "1500" and "200" give "1700". A non-numeric value makes
            // Convert.ToInt64 throw.
            long amount = 0;
            if(!string.IsNullOrWhiteSpace(requestParameter.AmountTrxn))
            {
                amount += Convert.ToInt64(requestParameter.AmountTrxn);
            }

            if (!string.IsNullOrWhiteSpace(requestParameter.TipAmount))
            {
                amount += Convert.ToInt64(requestParameter.TipAmount);
            }
            ExecuteTransactionReq executeTransactionReq = new ExecuteTransactionReq()
            {
                PAN = requestParameter.PAN,
                DateExpiration = requestParameter.DateExpiration,
                CardHolderName = requestParameter.CardHolderName,
                AmountTrxn = amount.ToString() 
            };

            // The channel data uses the payment-initiation transaction type, while the adapter
            // carries RenmetecTouchPointTrxType.
            RENMETECTouchPointsConfigurations additionalChannelData = new RENMETECTouchPointsConfigurations();
            additionalChannelData.RENMETECTouchPointsTransactionType = EnvironmentSettings.RenmetecTouchPointPaymentInitiationTrxType;
            additionalChannelData.IsWebRequest = true;
            additionalChannelData.SubMerchantId = subMerchantId;
            additionalChannelData.SubMerchantName = subMerchantName;

            ExternalRequestBase externalRequest = messagesAdapter.ConvertToExternalRequest(executeTransactionReq, host.MessageFormat);
            // The converted request is recorded before sending, so it is kept even if the send
            // fails.
            this.ExternalRequest = externalRequest?.ToString();
            ExternalResponseBase externalResponse = host.SendMessage(externalRequest, additionalChannelData);

            PaymentInitiationRes paymentInitiationRes = null;
            if (externalResponse != null)
            {
                // The reply is cast to SharedRes<object>, and its raw ResponseStr is parsed as a
                // PaymentInitiationRes.
                SharedRes<object> paymentInitiation = (SharedRes<object>)externalResponse;
                this.ExternalResponse = externalResponse?.ToString();

                paymentInitiationRes = JsonConvert.DeserializeObject<PaymentInitiationRes>(paymentInitiation.ResponseStr);
            }

            // A missing reply, a missing success flag or a missing response body raises
            // ErrorInReadingMessageFromServer.
            if (paymentInitiationRes == null || paymentInitiationRes.success == null || paymentInitiationRes.response == null)
            {
                throw new MwServerSystemException(MwServerConstants.ErrorInReadingMessageFromServer);
            }

            // The success flag is a string. Only a value equal to "false", ignoring case, is
            // treated as failure, and the host's errorDesc becomes the exception message.
            if (paymentInitiationRes.success.ToLower() == false.ToString().ToLower())
            {
                throw new MwServerSystemException(paymentInitiationRes.response.errorDesc);
            }

            // The OTP reference number and the host's request id are returned to the caller.
            responseParameter.OTPReferenceNumber = paymentInitiationRes.response.otpReferenceNumber;
            responseParameter.OTPRequestId = paymentInitiationRes.response.requestId;

            responseParameter.Success = true;
        }
    }
}
