/*
 * Posts a JSON notification to the push service whose base URL comes from the PushServiceUrl app
 * setting. Any trailing slash is removed before "/send" is appended. The post runs on a
 * thread-pool task, so callers need not await it. Any failure, including a missing setting, is
 * caught and logged with no communication log id.
 */
using Common.Constants;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Framework.Manager
{
    /// <summary>Sends push notifications to the merchant app through the push service at the PushServiceUrl setting ({url}/send).</summary>
    public static class PushNotificationManager
    {
        /// <summary>Sends in the background; a failure is logged, not thrown.</summary>
        public static Task NotifyAsync(string token, int type, string message, long notificationId, CUBELang language, string txnId, string data = null, string title = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        // Language is sent as "ar" only for CUBELang.ar, and as "en" for every
                        // other value.
                        client.UploadString(ConfigurationManager.AppSettings["PushServiceUrl"].TrimEnd('/') + "/send", JsonConvert.SerializeObject(new
                        {
                            Token = token, Type = type, Message = message, NotificationId = notificationId, Language = language == CUBELang.ar ? "ar" : "en", TxnId = txnId, Data = data, Title = title
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogException(ex);
                }
            });
        }
    }
}
