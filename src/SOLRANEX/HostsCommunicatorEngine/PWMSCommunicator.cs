using Common.Constants;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The wallet system's (PWMS) client: each action is posted as JSON to {PWMSUrl}/{action} and the JSON reply read back.</summary>
    public class PWMSCommunicator
    {
        public static PWMSCommunicator Instance { get; } = new PWMSCommunicator();

        public TResponse SendRequest<TResponse>(object request, PWMSCommunicatorActions action, CUBELang language)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language.ToString();
                string reply = client.UploadString(ConfigurationManager.AppSettings["PWMSUrl"].TrimEnd('/') + "/" + action, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
