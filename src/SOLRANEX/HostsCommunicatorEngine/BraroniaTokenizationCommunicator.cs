using Common.Constants;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>
    /// The Braronia tokenization service's client: each call is posted as JSON to
    /// {BraroniaTokenizationUrl}/{controller}/{action} with the merchant's API key, and the JSON reply read back.
    /// </summary>
    public class BraroniaTokenizationCommunicator
    {
        public static BraroniaTokenizationCommunicator Instance { get; } = new BraroniaTokenizationCommunicator();

        public TResponse SendRequest<TResponse>(object request, BraroniaTokenizationCommunicatorControllers controller,
            BraroniaTokenizationCommunicatorActions action, CUBELang language, string apiKey)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language.ToString();
                client.Headers["ApiKey"] = apiKey;
                string reply = client.UploadString(ConfigurationManager.AppSettings["BraroniaTokenizationUrl"].TrimEnd('/') + "/" + controller + "/" + action,
                    JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
