using Common.Constants;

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
            return JsonHttp.Post<TResponse>("BraroniaTokenizationUrl", controller + "/" + action, request, language.ToString(), apiKey);
        }
    }
}
