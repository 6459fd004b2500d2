/*
 * Sends payment-host messages over HTTP. Every address is built from the inherited ServerIP except
 * the BENEFIT call, which uses the configured URL. JSON hosts go through Post, which serializes
 * the request and deserializes the reply into the type asked for. MoMo calls go through Send,
 * which sets the authorization, target-environment and reference headers and returns the status
 * and body even for error statuses; each MoMo call first fetches a bearer token with basic
 * authentication. Apple Pay, Samsung Pay and BENEFIT use the inherited Exchange.
 */
using Common.Constants;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.MOMOPay;
using Common.Message.IntegrationMessages.NPG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>A host reached over HTTP: the request is posted as JSON to {ServerIP}/{path} and the JSON reply read back.</summary>
    public class HostsCommunicatorWithVariables : HostsCommunicator
    {
        public ExternalUPGResponseBase SendMessage(ExternalUPGRequestBase request)
        {
            // The request carries its own path in ServiceURl, which Post joins to ServerIP.
            return Post<ExternalUPGResponseBase>(request.ServiceURl, request);
        }

        /// <summary>A card switch message, posted to {ServerIP}/transaction.</summary>
        public NPGResponse SendMessage(NPGRequest request)
        {
            return Post<NPGResponse>("transaction", request);
        }

        /// <summary>
        /// An MTN MoMo call: a token of the product (collection or disbursement) for the host's API user, then the request
        /// the configuration names, or, with no request, the status of the earlier request RequestReferenceId. The reply is
        /// the HTTP status and body.
        /// </summary>
        public override ExternalResponseBase SendMessage(ExternalRequestBase request, MOMOPayConfigurations configurations)
        {
            // path is set only for calls that post a body or poll a status; the authorize calls
            // return from inside the switch.
            string path;
            switch (configurations.TransactionType)
            {
                case MOMOPayConstants.MOMOPayTransactionType.AuthorizePaymentForResetPassword:
                case MOMOPayConstants.MOMOPayTransactionType.Light:
                    // These calls ignore the request. They post a login hint built from
                    // MerchantLoginValue under a collection token, with RequestReferenceId as the
                    // reference header.
                    return Send("collection/v1_0/bc-authorize", JsonConvert.SerializeObject(new
                    {
                        login_hint = "ID:" + configurations.MerchantLoginValue + "/MSISDN",
                        scope = "profile",
                        access_type = "offline"
                    }), Token("collection", configurations), configurations.RequestReferenceId);
                case MOMOPayConstants.MOMOPayTransactionType.R2P:
                    path = "collection/v1_0/requesttopay";
                    break;
                case MOMOPayConstants.MOMOPayTransactionType.Transfer:
                case MOMOPayConstants.MOMOPayTransactionType.MerchantTransfer:
                    path = "disbursement/v1_0/transfer";
                    break;
                case MOMOPayConstants.MOMOPayTransactionType.Refund:
                    path = "disbursement/v1_0/refund";
                    break;
                default:
                    // Any other type throws before a token is fetched.
                    throw new NotSupportedException(configurations.TransactionType.ToString());
            }
            // The product is the first path segment: "disbursement/v1_0/refund" gives
            // "disbursement", so transfers and refunds get disbursement tokens and R2P gets a
            // collection token.
            string authorization = Token(path.Substring(0, path.IndexOf('/')), configurations);
            // A null request means a status poll: a GET of {path}/{reference} with no reference
            // header. Otherwise the request is posted with RequestReferenceId as X-Reference-Id.
            return request == null
                ? Send(path + "/" + configurations.RequestReferenceId, null, authorization, null)
                : Send(path, JsonConvert.SerializeObject(request), authorization, configurations.RequestReferenceId);
        }

        private string Token(string product, MOMOPayConfigurations configurations)
        {
            // The configured user and password take priority, and each falls back on its own to
            // the host's APIUserId or APIUserPassword. They are joined as user:password and
            // base64-encoded for basic authentication.
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((configurations.MomoPayApiUser ?? APIUserId) + ":"
                + (configurations.MomoPayApiPassword ?? APIUserPassword)));
            // The token call posts an empty JSON object to {product}/token/, and the reply body's
            // access_token is put after "Bearer ".
            return "Bearer " + JObject.Parse(Send(product + "/token/", "{}", "Basic " + credentials, null).ResponseStr)["access_token"];
        }

        /// <summary>The last request sent to the host and its reply, as JSON.</summary>
        public string ExternalRequest { get; private set; }
        /// <summary>
        /// Only the BENEFIT call sets these; ExternalResponse is null when the gateway gave no
        /// reply.
        /// </summary>
        public string ExternalResponse { get; private set; }

        /// <summary>
        /// A BENEFIT payment initiation, posted to the merchant's account URL: the tranportal id and, as trandata, the payment with
        /// the id and password, AES-256-CBC encrypted with the account's resource key and IV, in hex.
        /// </summary>
        public ExternalResponseBase SendMessage(ExternalRequestBase request, BenefitConfigurations configurations)
        {
            // The tranportal id and password are added to the request's own fields before
            // encryption, so the password is sent only inside trandata.
            var payment = JObject.FromObject(request);
            payment["id"] = configurations.TranportalID;
            payment["password"] = configurations.TranportalPassword;
            // The gateway receives an array holding the one payment, serialized with no
            // whitespace.
            byte[] data = Encoding.UTF8.GetBytes(new JArray(payment).ToString(Formatting.None));
            string trandata;
            // Aes.Create defaults to CBC with PKCS7 padding. The key and IV are the UTF-8 bytes of
            // the configured strings, so a 32-character key gives AES-256 and the IV must be 16
            // bytes.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(configurations.ResourceKey), Encoding.UTF8.GetBytes(configurations.IV)))
            {
                // BitConverter writes upper-case hex pairs joined by dashes; removing the dashes
                // leaves two hex characters per byte.
                trandata = BitConverter.ToString(encryptor.TransformFinalBlock(data, 0, data.Length)).Replace("-", string.Empty);
            }
            // The URLs are copied from the request's responseURL and errorURL fields, and missing
            // ones come out as null.
            var message = new JArray(new JObject { ["id"] = configurations.TranportalID, ["trandata"] = trandata, ["responseURL"] = payment["responseURL"], ["errorURL"] = payment["errorURL"] });
            ExternalRequest = message.ToString(Formatting.None);
            string reply;
            // A null reply is not thrown; it becomes a status "0" reply with an exception text.
            // Otherwise the reply is read as an array and its first element is returned.
            Exchange(configurations.URL, message, out reply);
            ExternalResponse = reply;
            return reply == null ? new Common.Message.IntegrationMessages.Benefit.BenefitPayRes { status = "0", Exception = "The BENEFIT gateway could not be reached" }
                : JsonConvert.DeserializeObject<Common.Message.IntegrationMessages.Benefit.BenefitPayRes[]>(reply)[0];
        }

        /// <summary>An Apple Pay call: StartAttempt asks for a merchant session at {ServerIP}/paymentSession.</summary>
        public ExternalResponseBase SendMessage(ExternalRequestBase request, ApplePayConfigurations configurations)
        {
            // Only StartAttempt is handled; any other type throws, naming the type.
            switch (configurations.ApplePayTransactionType)
            {
                case ApplePayConstants.TrasnactionType.StartAttempt:
                    string reply;
                    // The routing result and the raw reply are passed back unparsed, so the caller
                    // reads the session from Response.
                    var routingResult = Exchange("paymentSession", request, out reply);
                    return new Common.Message.IntegrationMessages.ApplePay.SharedRes { RoutingResult = routingResult, Response = reply };
                default:
                    throw new NotSupportedException(configurations.ApplePayTransactionType.ToString());
            }
        }

        /// <summary>A Samsung Pay call: WEB creates a web-checkout transaction at {ServerIP}/transactions.</summary>
        public ExternalResponseBase SendMessage(ExternalRequestBase request, SamsungConfigurations configurations)
        {
            // Only WEB is handled; the reply is returned raw, as for Apple Pay.
            switch (configurations.SamsungTransactionType)
            {
                case SamsungConstants.TrasnactionType.WEB:
                    string reply;
                    var routingResult = Exchange("transactions", request, out reply);
                    return new Common.Message.IntegrationMessages.Samsung.SharedRes { RoutingResult = routingResult, Response = reply };
                default:
                    throw new NotSupportedException(configurations.SamsungTransactionType.ToString());
            }
        }

        /// <summary>A card refund of an earlier card transaction, posted to {ServerIP}/refund.</summary>
        public CardRefundRes SendMessage(CardRefundReq request)
        {
            return Post<CardRefundRes>("refund", request);
        }

        private MOMOPayExternalRes Send(string path, string body, string authorization, string referenceId)
        {
            var request = (HttpWebRequest)WebRequest.Create(ServerIP.TrimEnd('/') + "/" + path);
            // No body means a GET, used for status polls; otherwise the JSON body is posted.
            request.Method = body == null ? "GET" : "POST";
            // The header is basic for token calls and bearer for all others.
            request.Headers[HttpRequestHeader.Authorization] = authorization;
            request.Headers["X-Target-Environment"] = MoMoPayTargetEnvironment;
            if (referenceId != null)
            {
                request.Headers["X-Reference-Id"] = referenceId;
            }
            if (body != null)
            {
                request.ContentType = "application/json";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                // A WebException that carries a response, such as a 4xx or 5xx status, is
                // unwrapped so the status and body reach the caller. One with no response, such as
                // a failed connection, propagates.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // The whole body is read as text, and disposing the reader and the response
                // releases the connection.
                return new MOMOPayExternalRes { ResponseCode = response.StatusCode, ResponseStr = reader.ReadToEnd() };
            }
        }

        protected TResponse Post<TResponse>(string path, object request)
        {
            // UploadString posts and throws WebException on an error status, so Post returns only
            // deserialized success replies.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Trimming the slash on both sides leaves exactly one slash between ServerIP and
                // path.
                string reply = client.UploadString(ServerIP.TrimEnd('/') + "/" + path.TrimStart('/'), JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
