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
    }
}
