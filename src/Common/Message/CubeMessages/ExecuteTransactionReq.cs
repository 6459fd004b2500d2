namespace Common.Message.CubeMessages
{
    /// <summary>A transaction as the middleware asks a host to carry it out; AmountTrxn is in minor units.</summary>
    public class ExecuteTransactionReq
    {
        public int MessageTypeID { get; set; }
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        public string cvv2 { get; set; }
        public string CardHolderName { get; set; }
        public string AmountTrxn { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string CurrencyCodeTrxn { get; set; }
        public string ResponseUrl { get; set; }
        public string SystemTraceNr { get; set; }
        public string AcquirerTerminalId { get; set; }
        public string CardAcceptorBusinessCode { get; set; }
        public string MerchantName { get; set; }
        public string AcquiringInstID { get; set; }
        public string BankId { get; set; }
        public string NPGAcquirerCode { get; set; }
        public string OriginalNetworkReference { get; set; }
        public string ActionCode { get; set; }
        public string OrderId { get; set; }
        public string MerchantReference { get; set; }
        public string CardAcceptorIDcode { get; set; }
        public string CardAcceptorTerminalID { get; set; }
        /// <summary>For a refund: the host (HostID), the processing code, the original transaction (its ID, and its number at the
        /// host, TransactionNo), the card from its token, and why and by whom it is made.</summary>
        public int HostID { get; set; }
        public string ProcessingCode { get; set; }
        public string POSEntryMode { get; set; }
        public bool IsWebRequest { get; set; }
        public long OriginalTransactionId { get; set; }
        public string TransactionNo { get; set; }
        public string PushOrderId { get; set; }
        public string Track2Data { get; set; }
        public string ICCardSystemRelatedData { get; set; }
        public string PinBlock { get; set; }
        public string RefundReason { get; set; }
        public int RefundSource { get; set; }
        public int? RefundUserCreatorId { get; set; }
    }
}
