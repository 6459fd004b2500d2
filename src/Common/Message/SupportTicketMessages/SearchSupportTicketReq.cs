namespace Common.Message.SupportTicketMessages
{
    /// <summary>A page of support tickets (merchant requests), filtered by creator and problem type.</summary>
    public class SearchSupportTicketReq
    {
        public int DisplayStart { get; set; }
        public int DisplayLength { get; set; }
        public bool IsAll { get; set; }
        public int? CreatorId { get; set; }
        public int? ProblemTypeId { get; set; }
    }
}
