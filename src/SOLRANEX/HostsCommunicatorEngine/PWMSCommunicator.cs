using Common.Constants;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The wallet system's (PWMS) client: each action is posted as JSON to {PWMSUrl}/{action} and the JSON reply read back.</summary>
    public class PWMSCommunicator
    {
        public static PWMSCommunicator Instance { get; } = new PWMSCommunicator();

        public TResponse SendRequest<TResponse>(object request, PWMSCommunicatorActions action, CUBELang language)
        {
            return JsonHttp.Post<TResponse>("PWMSUrl", action.ToString(), request, language.ToString());
        }
    }
}
