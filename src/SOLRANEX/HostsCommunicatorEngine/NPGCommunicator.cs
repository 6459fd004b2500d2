using Common.Constants;
using Common.Message.IntegrationMessages.NPG;
using Framework.Core;
using System.Linq;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>The card switch (NPG): the host of the Host table whose format is NPG.</summary>
    public class NPGCommunicator
    {
        public static NPGCommunicator Instance { get; } = new NPGCommunicator();

        public HostsCommunicatorWithVariables Host
        {
            get { return MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(h => h.MessageFormat == MessageFormat.NPG); }
        }

        public NPGResponse SendMessage(NPGRequest request)
        {
            return Host.SendMessage(request);
        }
    }
}
