using Common.DbPropertyLayer;

namespace Common.Message.SupportTicketMessages
{
    public class SaveSupportTicketReq
    {
        public MerchantRequest MerchantRequest { get; set; }
        public int CurrentUserId { get; set; }
    }

    /// <summary>ErrorTicket is the id of the logged exception when the ticket could not be saved.</summary>
    public class SaveSupportTicketRes : ResponseBase
    {
        public string ErrorTicket { get; set; }
        public long MerchantRequestId { get; set; }
    }

    public class SaveTicketMessageReq
    {
        public MerchantRequestMessage MerchantRequestMessage { get; set; }
        public bool IsFromMerchantApp { get; set; }
    }

    /// <summary>ErrorTicket is the id of the logged exception when the message could not be saved.</summary>
    public class SaveTicketMessageRes : ResponseBase
    {
        public string ErrorTicket { get; set; }
        public long MerchantRequestMessageId { get; set; }
    }
}
