/*
 * Calls the tokenization service. Each request goes as JSON to the TokenizationUrl setting plus
 * the action's name, with the language as Accept-Language, and the reply is deserialized into the
 * caller's type. A fresh WebClient per call means the shared Instance holds no state.
 */
using Common.Constants;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The card-tokenization service's client: each action is posted as JSON to {TokenizationUrl}/{action} and the JSON reply read back.</summary>
    public class TokenizationCommunicator
    {
        public static TokenizationCommunicator Instance { get; } = new TokenizationCommunicator();

        public TResponse SendRequest<TResponse>(object request, TokenizationCommunicatorActions action, CUBELang language)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language.ToString();
                // The action enum is written by its name, which becomes the last path segment. An
                // error status surfaces as a WebException from UploadString.
                string reply = client.UploadString(ConfigurationManager.AppSettings["TokenizationUrl"].TrimEnd('/') + "/" + action, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
