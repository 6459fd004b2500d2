using Common.Constants;
using Common.Exceptions;
using Common.Message.IntegrationMessages.Invoice;
using Newtonsoft.Json;
using SOLRANEX.Security;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>
    /// The invoice cloud's client: posts a request as JSON to {InvoiceCloudUrl}/{service} and reads the
    /// JSON reply into the type the caller asks for.
    /// </summary>
    public class InvoiceCloudCommunicator
    {
        public static InvoiceCloudCommunicator Instance { get; } = new InvoiceCloudCommunicator();

        /// <summary>
        /// When the cloud cannot be reached: throws ServerConnectionError if throwOnConnectionError,
        /// else returns null.
        /// </summary>
        public T SendRequest<T>(object request, InvoiceCloudCommunicatorServices service, CUBELang language = CUBELang.en, bool throwOnConnectionError = true) where T : class
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[HttpRequestHeader.AcceptLanguage] = language == CUBELang.ar ? "ar" : "en";
                    string reply = client.UploadString(ConfigurationManager.AppSettings["InvoiceCloudUrl"].TrimEnd('/') + "/" + service,
                        JsonConvert.SerializeObject(request));
                    return JsonConvert.DeserializeObject<T>(reply);
                }
            }
            catch (WebException)
            {
                if (throwOnConnectionError)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError);
                }
                return null;
            }
        }

        public GetMerchantInvoiceBalanceExRes GetMerchantInvoiceBalanceEx(GetMerchantInvoiceBalanceExReq request, CUBELang language, bool throwOnConnectionError)
        {
            return SendRequest<GetMerchantInvoiceBalanceExRes>(request, InvoiceCloudCommunicatorServices.GetMerchantInvoiceBalance, language, throwOnConnectionError);
        }

        /// <summary>The hmac of a request: the fields sorted by name as name=value&amp;..., HMAC-SHA256 under the key.</summary>
        public string GenerateRequestSecureHash(Dictionary<string, string> fields, string key)
        {
            return SecureHash.GenerateSecureHash(SecureHash.ComposeData(fields), key);
        }

        public string GetOrderStatusHmac(OrderStatusInqExReq request)
        {
            return GenerateRequestSecureHash(new Dictionary<string, string>
            {
                { InvoiceCloudCommunicatorConstants.OrderId, request.OrderId.ToString() },
                { InvoiceCloudCommunicatorConstants.TxnDateTime, request.TxnDateTime }
            }, InvoiceCloudCommunicatorConstants.INVSecretKey);
        }
    }
}
