/*
 * Sends a request-to-pay for a merchant by one of two host paths. ValidateRequestParam first
 * checks currency, fee ranges and field lengths. CallPWMSHost normalises amount and transaction
 * id, builds an R2PReq and runs R2PService. CallUPGHost converts the request into a UPG message,
 * sends it to the UPG host's RequestToPay endpoint and maps the reply with InitResponse. Both
 * paths read requestMerchant, requestTerminal and merchantChannel from PayLinkOperationBase.
 * AllowCallUPG is true only in the production environment.
 */
using System;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages;
using SOLRANEX.HostsCommunicatorEngine;
using Framework.Manager;
using Common.Constants.Resources;

namespace Framework.PayLinkManagement
{

    public class RequestToPayService : RequestToPay<RequestToPayReq, RequestToPayRes> { }

    public class RequestToPay<T, R> : PayLinkOperationBase<T, R>
        where T : RequestToPayReq, new()
        where R : RequestToPayRes, new()
    {

        #region Property
        /// <summary>
        /// True only when the configured environment name exactly equals the text of
        /// EnvironmentName.PROD.
        /// </summary>
        public override bool AllowCallUPG
        {
            get
            {
                return SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.PROD.ToString();

            }
        }

        protected override bool CheckSystemMode
        {
            get { return true; }
        }

        protected override bool ValidatePWMS
        {
            get { return true; }
        }

        protected override bool CheckDigitalQrTerminal
        {
            get { return true; }
        }
        #endregion
        protected override void ValidateRequestParam(T requestParameter)
        {
            // A zero currency is accepted only when an ISO QR or a transaction id identifies the
            // payment instead, such as when paying an existing QR.
            if (requestParameter.Currency == 0 && (string.IsNullOrWhiteSpace(requestParameter.ISOQR) && requestParameter.TxnId == 0))
            {
                throw new SOLRANEXSystemException("Invalid Currency.");
            }
            // A positive currency must exist in the cached currency list.
            if (requestParameter.Currency > 0)
            {
                var currency = CacheManager.Instance.CurrencyList.Find(s => s.Id == requestParameter.Currency);
                if (currency == null)
                    throw new SOLRANEXSystemException("Invalid Currency.");
            }
            // The percentage may be 0 to 100 inclusive; the fixed fee may be 0 up to fifteen
            // nines.
            if (requestParameter.ConvenienceFeePercentage < 0 || requestParameter.ConvenienceFeePercentage > 100) throw new SOLRANEXSystemException("Invalid ConvenienceFeePercentage.");
            if (requestParameter.ConvenienceFeeFixed < 0 || requestParameter.ConvenienceFeeFixed > 999999999999999) throw new SOLRANEXSystemException("Invalid ConvenienceFeeFixed.");
            // These optional texts are checked only when not blank, with a limit of 25 characters
            // each.
            if (!string.IsNullOrWhiteSpace(requestParameter.LoyaltyNumber) && requestParameter.LoyaltyNumber.Length > 25)
                throw new SOLRANEXSystemException("Invalid LoyaltyNumber.");

            if (!string.IsNullOrWhiteSpace(requestParameter.CustomerLabel) && requestParameter.CustomerLabel.Length > 25)
                throw new SOLRANEXSystemException("Invalid CustomerLabel.");

            if (!string.IsNullOrWhiteSpace(requestParameter.PurposeOfTransaction) && requestParameter.PurposeOfTransaction.Length > 25)
                throw new SOLRANEXSystemException("Invalid PurposeOfTransaction.");

            if (!string.IsNullOrWhiteSpace(requestParameter.BillNumber) && requestParameter.BillNumber.Length > 25)
                throw new SOLRANEXSystemException("Invalid BillNumber.");

            // MerchantReference is allowed up to 300 characters and Validity up to 15.
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantReference) && requestParameter.MerchantReference.Length > 300)
                throw new SOLRANEXSystemException("Invalid MerchantReference.");

            if (!string.IsNullOrWhiteSpace(requestParameter.Validity) && requestParameter.Validity.Length > 15)
                throw new SOLRANEXSystemException("Invalid Validity.");

            // MobileNumber is required and must be 9 to 14 characters long; "0123456789" (10)
            // passes, and only the length is checked.
            if (string.IsNullOrWhiteSpace(requestParameter.MobileNumber) || requestParameter.MobileNumber.Length < 9 || requestParameter.MobileNumber.Length > 14)
                throw new SOLRANEXSystemException("Invalid MobileNumber.");

        }

        protected override void CallPWMSHost(T requestParameter, R responseParameter)
        {
            // A positive AmountTrxn is treated as minor units and converted with the currency's
            // decimal fraction, replacing any Amount sent; otherwise the caller's Amount is used
            // unchanged.
            if (requestParameter.AmountTrxn > 0)
            {
                int decimalFraction = CurrencyManagement.GetDecimalFraction(requestParameter.Currency);
                requestParameter.Amount = SOLRANEX.Utilities.AmountConverter.ConvertFromPiaster(requestParameter.AmountTrxn, decimalFraction);
            }
            // A positive SystemReference replaces TxnId, so the service works on the referenced
            // transaction.
            if (requestParameter.SystemReference > 0)
            {
                requestParameter.TxnId = requestParameter.SystemReference;
            }
            // IsMoMoPay is true only when the merchant is flagged for it and also has a MomoPay
            // account id.
            var operation = new R2PReq
            {
                Amount = requestParameter.Amount,
                TxnId = requestParameter.TxnId,
                ISOQR = requestParameter.ISOQR,
                MobileNumber = requestParameter.MobileNumber,
                MerchantId = requestParameter.MerchantId,
                TerminalId = requestParameter.TerminalId,
                BillNumber = requestParameter.BillNumber,
                ConsumerMobileNumber = requestParameter.ConsumerMobileNumber,
                ConvenienceFeeFixed = requestParameter.ConvenienceFeeFixed,
                ConvenienceFeePercentage = requestParameter.ConvenienceFeePercentage,
                Currency = requestParameter.Currency,
                CustomerLabel = requestParameter.CustomerLabel,
                LoyaltyNumber = requestParameter.LoyaltyNumber,
                MerchantReference = requestParameter.MerchantReference,
                PurposeOfTransaction = requestParameter.PurposeOfTransaction,
                SystemReference = requestParameter.SystemReference,
                Validity = requestParameter.Validity,
                Tip = requestParameter.Tip,
                PayeeNote = requestParameter.PayeeNote,
                PayerMessage = requestParameter.PayerMessage,
                IsMoMoPay = requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId.HasValue,
                MomoPayAccountId = requestMerchant.MomoPayAccountId,
                CurrentUserBankId = requestMerchant.BankId,
                MerchantRefId = requestMerchant.MerchantRefId,
                TerminalNodeId = requestTerminal.NodeId,
                MomoPaySubMerchantsDataStr = requestParameter.MomoPaySubMerchantsDataStr
            };

            R2PService r2pService = new R2PService() { };
            R2PRes response = r2pService.ExecuteOperation(operation);
            // The service's external request and response are kept on this operation.
            this.ExternalRequest = response.ExternalRequest;
            this.ExternalResponse = response.ExternalResponse;
            responseParameter.Message = response.Message;
            responseParameter.MoMoPayR2PRef = response.MoMoPayR2PRef;
            responseParameter.Success = response.Success == Definitions.SuccessEnum.Success;
            // ReceiverAccountNumber echoes the request's mobile number. TxnDate is the local time
            // as fourteen digits, year through second.
            responseParameter.ReceiverAccountNumber = requestParameter.MobileNumber;
            responseParameter.ReceiverName = response.ReceiverName;
            responseParameter.ReceiverScheme = response.ReceiverScheme;
            responseParameter.TxnDate = DateTime.Now.ToString("yyyyMMddHHmmss");
            responseParameter.MerchantReference = requestParameter.MerchantReference;
            responseParameter.Validity = requestParameter.Validity;
            responseParameter.MName = response.MName;
            responseParameter.ISOQR = response.ISOQR;
            responseParameter.SystemReference = response.SystemReference;

        }

        /// <summary>
        /// The UPG host must be registered under UPGConstants.UPGHost. Adapter data is filled
        /// before the message is built and converted, and the service path is set on the converted
        /// request before it is sent.
        /// </summary>
        protected override void CallUPGHost(T requestParameter, R responseParameter)
        {
            var mesAdapter = new SOLRANEX.Adapters.UPGMessagesAdapter();
            Common.Message.IntegrationMessages.ExternalUPGRequestBase externalRequest = null;
            Common.Message.IntegrationMessages.ExternalUPGResponseBase externalResponse = null;
            var upgRequest = new Common.Message.IntegrationMessages.UPG.UPGReq();
            var upgHost = MWServer.Instance.HostsFactory.GetHost(UPGConstants.UPGHost);
            if (upgHost == null)
            {
                throw new SOLRANEXSystemException("Could not find UPG host");
            }
            this.FillAdapterData(requestParameter, mesAdapter, upgHost);
            InitMessage(requestParameter, upgRequest);
            externalRequest = mesAdapter.ConvertToExternalRequest(upgRequest, MessageFormat.UPG);
            externalRequest.ServiceURl = "paylink.svc/api/RequestToPay";
            externalResponse = upgHost.SendMessage(externalRequest) as Common.Message.IntegrationMessages.ExternalUPGResponseBase;
            InitResponse(responseParameter, externalResponse);
        }
        /// <summary>
        /// Success is read with bool.Parse, which accepts "true" or "false" in any letter case and
        /// throws FormatException on other text; SystemReference is cast to long.
        /// </summary>
        protected void InitResponse(R responseParameter, Common.Message.IntegrationMessages.ExternalUPGResponseBase res)
        {
            responseParameter.Message = res.Message;
            responseParameter.Success = bool.Parse(res.Success);
            responseParameter.ReceiverAccountNumber = res.ReceiverAccountNumber;
            responseParameter.ReceiverName = res.ReceiverName;
            responseParameter.ReceiverScheme = res.ReceiverScheme;
            responseParameter.SystemReference = (long)res.SystemReference;
            responseParameter.TxnDate = res.TxnDate;
            responseParameter.ISOQR = res.ISOQR;
            responseParameter.MName = res.MName;
            responseParameter.MerchantReference = res.MerchantReference;
            responseParameter.Validity = res.Validity;
        }
        /// <summary>
        /// Merchant and terminal ids come from merchantChannel, not from the request. SecureHash
        /// carries the channel's UPG secret key, and the local timestamp uses the fourteen-digit
        /// yyyyMMddHHmmss form.
        /// </summary>
        protected void InitMessage(T requestParameter, Common.Message.IntegrationMessages.UPG.UPGReq req)
        {
            req.AmountTrxn = requestParameter.AmountTrxn;
            req.Amount = requestParameter.Amount;
            req.Currency = requestParameter.Currency;
            req.Validity = requestParameter.Validity;
            req.MerchantReference = requestParameter.MerchantReference;
            req.MobileNumber = requestParameter.MobileNumber;
            req.MerchantId = merchantChannel.UPGMerchantId.ToString();
            req.TerminalId = merchantChannel.WebTerminalId;
            req.DateTimeLocalTrxn = DateTime.Now.ToString("yyyyMMddHHmmss");
            req.ConsumerMobileNumber = requestParameter.ConsumerMobileNumber;
            req.LoyaltyNumber = requestParameter.LoyaltyNumber;
            req.CustomerLabel = requestParameter.CustomerLabel;
            req.PurposeOfTransaction = requestParameter.PurposeOfTransaction;
            req.BillNumber = requestParameter.BillNumber;
            req.Tip = requestParameter.Tip;
            req.ConvenienceFeeFixed = requestParameter.ConvenienceFeeFixed;
            req.ConvenienceFeePercentage = requestParameter.ConvenienceFeePercentage;
            req.SecureHash = merchantChannel.UPGSecretKey;
            req.TxnId = requestParameter.TxnId;
            req.ISOQR = requestParameter.ISOQR;
        }

    }

}
