using Common.DbPropertyLayer;
using Common.Message.Framework.core;
using SOLRANEX.HostsCommunicatorEngine;

namespace SOLRANEX.Adapters
{
    /// <summary>Turns an internal request into the message a host expects, for one merchant, terminal and host.</summary>
    public class MessagesAdapter
    {
        public long CommunicationLogId { get; set; }
        public HostsCommunicator Host { get; set; }
        public Merchant TransactionMerchant { get; set; }
        public Terminal TransactionTerminal { get; set; }
        public FetchMerchantChannelRes MerchantChannel { get; set; }
        public string StoreId { get; set; }
    }
}
