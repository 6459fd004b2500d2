/*
 * Records one service call for tracing. The times are strings, so they sort and compare as text,
 * not as dates. The nullable ids stay null when a call involves no merchant, terminal or
 * transaction.
 */
namespace Common.DbPropertyLayer
{
    /// <summary>One operation call: what came in, what went out, and to whom.</summary>
    public class CommunicationLog
    {
        public long Id { get; set; }
        public string ServiceName { get; set; }
        public string RequestDateTime { get; set; }
        public string ResponseDateTime { get; set; }
        public long? MerchantRefId { get; set; }
        public long? TerminalNodeId { get; set; }
        public string InternalRequest { get; set; }
        public string InternalResponse { get; set; }
        public string ExternalRequest { get; set; }
        public string ExternalResponse { get; set; }
        public long? TransactionLogId { get; set; }
    }
}
