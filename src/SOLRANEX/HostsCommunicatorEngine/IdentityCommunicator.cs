using Common.Constants;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The identity server's client: each action is posted as JSON to {IdentityUrl}/{action} and the JSON reply read back.</summary>
    public class IdentityCommunicator
    {
        public static IdentityCommunicator Instance { get; } = new IdentityCommunicator();

        public TResponse SendRequest<TResponse>(object request, IdentityCommunicatorActions action, CUBELang language)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language.ToString();
                string reply = client.UploadString(ConfigurationManager.AppSettings["IdentityUrl"].TrimEnd('/') + "/" + action, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
