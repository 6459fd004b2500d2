using Common.Constants;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The 3-D Secure server's client: each action is posted as JSON to {ThreeDSServerUrl}/{action} and the JSON reply read back.</summary>
    public class ThreeDSCommunicator
    {
        public static ThreeDSCommunicator Instance { get; } = new ThreeDSCommunicator();

        public TResponse SendRequest<TResponse>(object request, ThreeDSServerCommunicatorActions action, CUBELang language)
        {
            return JsonHttp.Post<TResponse>("ThreeDSServerUrl", action.ToString(), request, language.ToString());
        }
    }
}
