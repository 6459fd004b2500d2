using Common.Constants;
using Common.Message.IntegrationMessages;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>An outside host the middleware sends messages to, as its Host row describes it.</summary>
    public class HostsCommunicator
    {
        public int HostRefId { get; set; }
        public string HostName { get; set; }
        public int MessageType { get; set; }
        public MessageFormat MessageFormat { get; set; }
        public string ServerIP { get; set; }
        public string StoreId { get; set; }
        public int? BankId { get; set; }
        public string MoMoPayTargetEnvironment { get; set; }
        public string APIUserId { get; set; }
        public string APIUserPassword { get; set; }
        public string TPEncryptionKey { get; set; }
        public string TPMerchantId { get; set; }
        public string TPMerchantName { get; set; }
        public string SamsungPaySDKJS { get; set; }
        public bool ManualCheckStatus { get; set; }

        public int HostID
        {
            get { return HostRefId; }
        }

        /// <summary>An MTN MoMo call; only a host reached over HTTP (HostsCommunicatorWithVariables) makes it.</summary>
        public virtual ExternalResponseBase SendMessage(ExternalRequestBase request, MOMOPayConfigurations configurations)
        {
            throw new System.NotSupportedException(HostName);
        }

        /// <summary>A loyalty-points call, posted to {ServerIP}/{transaction type}.</summary>
        public ExternalResponseBase SendMessage(ExternalRequestBase request, RENMETECTouchPointsConfigurations configurations)
        {
            string reply;
            var routingResult = Exchange(configurations.RENMETECTouchPointsTransactionType, request, out reply);
            return new Common.Message.IntegrationMessages.RENMETECTouchPoints.SharedRes<object> { RoutingResult = routingResult, ResponseStr = reply };
        }

        /// <summary>Tells a bank's notification host of a payment, posted to {ServerIP}/{Action}.</summary>
        public RoutingResult SendNotification(Common.Message.BankNotificationManagement.BankNotificationModel notification)
        {
            string reply;
            return Exchange(notification.Action, notification, out reply);
        }

        /// <summary>Posts the request as JSON to {ServerIP}/{path}, or to path when it is a full URL; the reply is the body, also of an error status. Failed when the host was not reached or refused.</summary>
        protected RoutingResult Exchange(string path, object request, out string reply)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    reply = client.UploadString(path.Contains("://") ? path : ServerIP.TrimEnd('/') + "/" + path, JsonConvert.SerializeObject(request));
                    return RoutingResult.Success;
                }
                catch (WebException ex)
                {
                    reply = null;
                    if (ex.Response != null)
                    {
                        using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            reply = reader.ReadToEnd();
                        }
                    }
                    return RoutingResult.Failed;
                }
            }
        }
    }
}
