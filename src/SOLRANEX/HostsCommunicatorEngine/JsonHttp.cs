/*
 * Posts a JSON body to the base URL named by an appSettings key plus a path, and returns the reply
 * deserialized to the type asked for. It sends the language as Accept-Language and, when one is
 * given, an ApiKey header. Each call builds and disposes its own WebClient.
 */
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>Posts a request as JSON to {the base URL of an appSettings entry}/{path} and reads the JSON reply back.</summary>
    internal static class JsonHttp
    {
        public static TResponse Post<TResponse>(string urlSetting, string path, object request, string language, string apiKey = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.AcceptLanguage] = language;
                // A null apiKey sends no ApiKey header at all.
                if (apiKey != null)
                {
                    client.Headers["ApiKey"] = apiKey;
                }
                string reply = client.UploadString(ConfigurationManager.AppSettings[urlSetting].TrimEnd('/') + "/" + path, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
