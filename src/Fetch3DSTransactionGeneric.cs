/*
 * Fetches a pending 3DS transaction from the 3DS server and prepares it for the pay-link page.
 * ExecuteInternal builds a request signed over the merchant ID and local transaction time, sends
 * it, and rejects failed replies and statuses other than 0 or 1. It then fills the response with
 * the transaction, an ISO currency description and card fields taken from the stored original
 * request. GetResponseForLog serializes that response for logging with the card number and CVV
 * hidden, then puts the real values back.
 */
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.ThreeDSServer;
using Framework.Core;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class Fetch3DSTransaction<T, R> : PayLinkOperationBase<T, R>
        where T : Fetch3DTransactionReq, new() 
        where R : Fetch3DTransactionRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            var getThreeDSTxnReq = new GetThreeDSTxnReq()
            {
                ThreeDSTxnGuid = requestParameter.TransactionToken,
                MerchantID = requestParameter.MerchantId,
                DateTimeLocalTrxn = requestParameter.DateTimeLocalTrxn
            };

            // The signature covers only these two fields; ComposeData joins them into one string,
            // which is signed with the 3DS secret key.
            var paramsForHashing = new Dictionary<string, string>();
            paramsForHashing.Add(
                MwServerConstants.MerchantId,
                getThreeDSTxnReq.MerchantID
            );
            paramsForHashing.Add(
                MwServerConstants.DateTimeLocalTrxn,
                getThreeDSTxnReq.DateTimeLocalTrxn
            );
            var dataToBeHashed = this.ComposeData(paramsForHashing);

            getThreeDSTxnReq.SecureHash = Security.SecureHash.GenerateSecureHash(dataToBeHashed, MwServerConstants.ThreeDSSecretKey);

            var response = SOLRANEX.HostsCommunicatorEngine.ThreeDSCommunicator.Instance.SendRequest<GetThreeDSTxnRes>
                (getThreeDSTxnReq, Common.Constants.ThreeDSServerCommunicatorActions.GetThreeDSTxn, RequestLanguage);

            // A null reply, a non-success flag and a missing transaction all raise the same
            // exception.
            if (!(response != null && response.Success == Framework.Definitions.SuccessEnum.Success && response.ThreeDSTrxn != null))
            {
                throw new Common.Exceptions.SOLRANEXSystemException("Error while retrieving 3DS transaction");
            }

            // Only statuses 0 and 1 pass; any other value raises the "already processed" error.
            if (response.ThreeDSTrxn.TxnStatus != 1
                && response.ThreeDSTrxn.TxnStatus != 0)
            {
                throw new Common.Exceptions.SOLRANEXSystemException("3DS transaction already processed");
            }

            responseParameter.ThreeDSTrxn = response.ThreeDSTrxn;

            //For QTS where the QTS module is unchanged and in order not to give issues to merchants
            if (!string.IsNullOrWhiteSpace(responseParameter.ThreeDSTrxn.ResponseURL)
                && string.IsNullOrWhiteSpace(responseParameter.ThreeDSTrxn.Setup3dsURL))
            {
                // Example: a ResponseURL ending in /Process3DS gives a Setup3dsURL ending in
                // /Setup3DS; Replace matches case exactly, so a URL without that exact text is
                // copied unchanged.
                responseParameter.ThreeDSTrxn.Setup3dsURL = responseParameter.ThreeDSTrxn.ResponseURL.Replace("Process3DS", "Setup3DS");
            }

            // The currency code is converted inside the lambda, once for each cached entry, and
            // compared with each currency Id; when nothing matches, IsoCurrency is left as it was.
            var currency = Framework.Manager.CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == Convert.ToInt16(responseParameter.ThreeDSTrxn.Currency));
            if (currency != null)
            {
                responseParameter.IsoCurrency = currency.Describtion;
            }

            if (!string.IsNullOrWhiteSpace(responseParameter.ThreeDSTrxn.OriginalRequest))
            {
                var originalPayByCardReq = Newtonsoft.Json.JsonConvert.DeserializeObject<Common.Message.CubeMessages.PayLink.PayByCardReq>(responseParameter.ThreeDSTrxn.OriginalRequest);
                responseParameter.CardHolderName = originalPayByCardReq.CardHolderName;
                responseParameter.CardNumber = originalPayByCardReq.PAN;
                responseParameter.CVV = originalPayByCardReq.cvv2;
                responseParameter.ExpDate = originalPayByCardReq.DateExpiration;
                // Cleared after its card fields are copied, so the stored request JSON is not
                // returned inside ThreeDSTrxn.
                responseParameter.ThreeDSTrxn.OriginalRequest = null;
                responseParameter._3dHostCardinalJSUrl = originalPayByCardReq._3dHostCardinalJSUrl;
            }

            responseParameter.Success = true;
        }

        /// <summary>
        /// Joins the pairs as key=value separated by '&amp;', in key order, so the result does not
        /// depend on insertion order. Example: {b:1, a:2} gives "a=2&amp;b=1&amp;", and Trim
        /// removes the final '&amp;'. Null or empty input gives an empty string.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
            {
                return string.Empty;
            }
            string data = string.Empty;
            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (KeyValuePair<string, string> pair in requestParameters)
            {
                data += string.Format("{0}={1}&", pair.Key, pair.Value);
            }
            return data.Trim('&');
        }

        /// <summary>
        /// Puts a masked card number and a fixed CVV placeholder into the response, serializes it,
        /// then restores both, so the caller's response object keeps the real values.
        /// </summary>
        protected override string GetResponseForLog(R responseParameter)
        {
            string maskedCardNumber = string.Empty;
            string realCardNumber = responseParameter.CardNumber;
            string realCvv = responseParameter.CVV;

            if (!String.IsNullOrEmpty(responseParameter.CardNumber))
            {
                maskedCardNumber = responseParameter.CardNumber.MaskCard();
                responseParameter.CardNumber = maskedCardNumber;
            }

            // The CVV is replaced even when it was empty, so the log never shows whether one was
            // present.
            responseParameter.CVV = "xxx";

            var serializedResponse = Newtonsoft.Json.JsonConvert.SerializeObject(responseParameter);

            responseParameter.CardNumber = realCardNumber;
            responseParameter.CVV = realCvv;

            return serializedResponse;
        }


    }
}
