using Common.Constants;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The 3-D Secure server's client: each action is posted as JSON to {ThreeDSServerUrl}/{action} and the JSON reply read back.</summary>
    public class ThreeDSCommunicator
    {
        public static ThreeDSCommunicator Instance { get; } = new ThreeDSCommunicator();

        public TResponse SendRequest<TResponse>(object request, ThreeDSServerCommunicatorActions action, CUBELang language)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language.ToString();
                string reply = client.UploadString(ConfigurationManager.AppSettings["ThreeDSServerUrl"].TrimEnd('/') + "/" + action, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
