using Common.Constants;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>An outside host the middleware sends messages to, as its Host row describes it.</summary>
    public class HostsCommunicator
    {
        public int HostRefId { get; set; }
        public string HostName { get; set; }
        public int MessageType { get; set; }
        public MessageFormat MessageFormat { get; set; }
        public string ServerIP { get; set; }
        public string StoreId { get; set; }
        public string MoMoPayTargetEnvironment { get; set; }
        public string APIUserId { get; set; }
        public string APIUserPassword { get; set; }

        public int HostID
        {
            get { return HostRefId; }
        }
    }
}
