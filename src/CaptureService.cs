/*
 * Captures an earlier transaction for the caller's terminal by passing the request to
 * CaptureTransactionBase and mapping its result onto the capture response. GetRequestForLog gives
 * a loggable JSON copy of the request with the card number and CVV2 masked. CheckSystemMode is
 * switched on for this operation. ComposeData builds a sorted key=value query string from a
 * dictionary.
 */
using System;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Definitions;
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.Framework.core;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using Common.Message.IntegrationMessages;
using Newtonsoft.Json;
using Framework.Manager;
using SOLRANEX.Utilities;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.PayLinkManagement
{
    public class CaptureService : CaptureService<CaptureReq, CaptureRes> { }

    public class CaptureService<T, R> : PayLinkOperationBase<T, R>
        where T : CaptureReq, new()
        where R : CaptureRes, new()
    {
        #region Properties

        protected override bool CheckSystemMode
        {
            get { return true; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Masks the sensitive fields in place on the request, serializes it, then puts the real
        /// values back, so the same object keeps its real card data afterward. A CVV2 of "123" is
        /// logged as "XXX", and the PAN goes through MaskCard.
        /// </summary>
        protected override string GetRequestForLog(T requestParameter)
        {
            // logMessage briefly holds the masked PAN before it is replaced by the serialized
            // JSON.
            var logMessage = string.Empty;
            var cardNumber = requestParameter.PAN;
            var cardCvv = requestParameter.cvv2;
            if (!string.IsNullOrEmpty(requestParameter.PAN))
            {
                logMessage = requestParameter.PAN.MaskCard();
                requestParameter.PAN = logMessage;
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.cvv2))
            {
                 requestParameter.cvv2 = new string('X', requestParameter.cvv2.Length);
            }
            logMessage = JsonConvert.SerializeObject(requestParameter);
            requestParameter.PAN = cardNumber;
            requestParameter.cvv2 = cardCvv;

            return logMessage;
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            var captureTransactionBaseService = new CaptureTransactionBase();

            // The request's SystemReference is sent as TransactionId, and the terminal id comes
            // from the resolved requestTerminal, not from the request.
            var response = captureTransactionBaseService.ExecuteOperation(new CaptureTransactionBaseReq()
            {
                RequestLanguage = RequestLanguage,
                TransactionId = requestParameter.SystemReference,
                NetworkReference = requestParameter.NetworkReference,
                Amount = requestParameter.AmountTrxn,
                PAN = requestParameter.PAN,
                ExpiryDate = requestParameter.DateExpiration,
                CVV2 = requestParameter.cvv2,
                TerminalId = requestTerminal.TerminalId,
                IsNotify = requestParameter.IsNotify,
                MerchantReference = requestParameter.MerchantReference,
                MobileNo = requestParameter.MobileNo,
                NotifyOrderPayment = requestParameter.NotifyOrderPayment,
                email = requestParameter.email
            });
            // With a null response nothing is mapped, so the response keeps its defaults and
            // Success stays false.
            if (response != null)
            {
                if (response.Errors != null && response.Errors.Any())
                {
                    responseParameter.Message = response.Errors.FirstOrDefault();
                }
                string message = string.Empty;
                // A message of "00" is turned into the text "Success"; any other non-blank message
                // is passed through, and a blank one becomes empty.
                if (!string.IsNullOrWhiteSpace(response.Message) && response.Message == "00")
                    message = SuccessEnum.Success.ToString();
                else if (!string.IsNullOrWhiteSpace(response.Message))
                    message = response.Message;
                responseParameter.ExternalTxnId = response.ExternalTxnId;
                responseParameter.Success = response.Success == SuccessEnum.Success ? true : false;
                responseParameter.Message = message;
                responseParameter.AuthCode = response.AuthCode;
                responseParameter.ReceiptNumber = response.ReceiptNumber;
                responseParameter.MerchantReference = requestParameter.MerchantReference;
                responseParameter.NetworkReference = response.NetworkReference;
                responseParameter.SystemReference = response.SystemReference;
                // ActionCode is "00" only for a successful capture; otherwise it is null.
                responseParameter.ActionCode = response.Success == SuccessEnum.Success ? "00" : null;
            }
        }

        /// <summary>
        /// Returns an empty string for null input. Otherwise it sorts the pairs by key and joins
        /// them as key=value with '&amp;', so {b:2, a:1} becomes "a=1&amp;b=2". Trim strips the
        /// '&amp;' left after the last pair; values are written as they are.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
                return string.Empty;
            string requestData = string.Empty;

            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var parameter in requestParameters)
            {
                requestData += string.Format("{0}={1}&", parameter.Key, parameter.Value);
            }
            return requestData.Trim(new char[] { '&' });
        }

        #endregion



    }

}
