using Common.Message.IntegrationMessages;
using Newtonsoft.Json;
using System.Net;
using System.Text;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>A host reached over HTTP: the request is posted as JSON to {ServerIP}/{path} and the JSON reply read back.</summary>
    public class HostsCommunicatorWithVariables : HostsCommunicator
    {
        public ExternalUPGResponseBase SendMessage(ExternalUPGRequestBase request)
        {
            return Post<ExternalUPGResponseBase>(request.ServiceURl, request);
        }

        protected TResponse Post<TResponse>(string path, object request)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string reply = client.UploadString(ServerIP.TrimEnd('/') + "/" + path.TrimStart('/'), JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<TResponse>(reply);
            }
        }
    }
}
