namespace Common.Message.CubeMessages
{
    /// <summary>A host's answer as the middleware reads it: ActionCode "00" is success.</summary>
    public class ExecuteTransactionRes : ResponseBase
    {
        public string ActionCode { get; set; }
        public string Message { get; set; }
        public string UniqueReferenceNumber { get; set; }
        public decimal? AmountTrxn { get; set; }
        public string AuthCode { get; set; }
        /// <summary>A failure of the middleware before the host answered; ApprovalCode, TransactionNo (and RetrievalRefNr, the
        /// host's reference) and SystemReference (the stored transaction) of an approved one.</summary>
        public string MWActionCode { get; set; }
        public string MWMessage { get; set; }
        public string ApprovalCode { get; set; }
        public string TransactionNo { get; set; }
        public string RetrievalRefNr { get; set; }
        public long? SystemReference { get; set; }
    }
}
