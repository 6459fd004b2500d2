/*
 * Posts one text message as JSON, with the configured sender, to the gateway and reports whether
 * its reply said it succeeded. The shared Instance holds no state, because each call uses its own
 * WebClient.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>Sends text messages through the SMS gateway at the SmsGatewayUrl setting ({url}/send).</summary>
    public class SmsCommunicator
    {
        public static SmsCommunicator Instance { get; } = new SmsCommunicator();

        public bool Send(string mobile, string text)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string reply = client.UploadString(ConfigurationManager.AppSettings["SmsGatewayUrl"].TrimEnd('/') + "/send",
                    JsonConvert.SerializeObject(new { Mobile = mobile, Text = text, Sender = ConfigurationManager.AppSettings["SmsSender"] }));
                // Only a Success of true gives true; false, null or a missing field gives false,
                // and a reply that is not JSON throws.
                return (bool?)JObject.Parse(reply)["Success"] == true;
            }
        }
    }
}
