namespace Common.DbPropertyLayer
{
    /// <summary>Why and by whom a refund was made; OriginalTxnId is the refund transaction's ID.</summary>
    public class RefundTransactionDetails
    {
        public long Id { get; set; }
        public long? OriginalTxnId { get; set; }
        public string RefundReason { get; set; }
        public int RefundSource { get; set; }
        public int? RefundUserCreatorId { get; set; }
    }

    /// <summary>The card-tokenization token of the card a transaction was paid with.</summary>
    public class TransactionsToken
    {
        public long TransactionId { get; set; }
        public string Token { get; set; }
    }

    /// <summary>The card of a transaction at the NPS (NBD) host, encrypted.</summary>
    public class NPSTransactionDetails
    {
        public long TransactionId { get; set; }
        public string EncryptedCardNo { get; set; }
    }

    /// <summary>A host as the Host table gives it; CommunicationMessageFormatName is the name of its message format.</summary>
    public class Host
    {
        public int? HostId { get; set; }
        public int MessageFormat { get; set; }

        public string CommunicationMessageFormatName
        {
            get { return ((Constants.MessageFormat)MessageFormat).ToString(); }
        }
    }
}
