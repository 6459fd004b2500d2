using Common.Constants;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The identity server's client: each action is posted as JSON to {IdentityUrl}/{action} and the JSON reply read back.</summary>
    public class IdentityCommunicator
    {
        public static IdentityCommunicator Instance { get; } = new IdentityCommunicator();

        public TResponse SendRequest<TResponse>(object request, IdentityCommunicatorActions action, CUBELang language)
        {
            return JsonHttp.Post<TResponse>("IdentityUrl", action.ToString(), request, language.ToString());
        }
    }
}
