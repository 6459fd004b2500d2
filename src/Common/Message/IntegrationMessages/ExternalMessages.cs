using Common.Constants;

namespace Common.Message.IntegrationMessages
{
    /// <summary>A request sent to an outside host, posted as JSON.</summary>
    public class ExternalRequestBase
    {
    }

    /// <summary>A reply read back from an outside host.</summary>
    public class ExternalResponseBase
    {
        public RoutingResult RoutingResult { get; set; }
    }

    /// <summary>A request to the UPG host; ServiceURl is the path it is posted to.</summary>
    public class ExternalUPGRequestBase : ExternalRequestBase
    {
        public string ServiceURl { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
        public decimal AmountTrxn { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string MobileNumber { get; set; }
        public string MerchantReference { get; set; }
        public string Validity { get; set; }
        public long TxnId { get; set; }
        public string ISOQR { get; set; }
    }

    public class ExternalUPGResponseBase : ExternalResponseBase
    {
        public string Success { get; set; }
        public string Message { get; set; }
        public string ISOQR { get; set; }
        public string ReceiverAccountNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
        public long? SystemReference { get; set; }
        public string TxnDate { get; set; }
        public string MName { get; set; }
        public string MerchantReference { get; set; }
        public string Validity { get; set; }
        public string SystemTxnId { get; set; }
        public string ActionCode { get; set; }
        public string AuthCode { get; set; }
        public string ExternalTxnId { get; set; }
        public string RefNumber { get; set; }
        public string ReceiptNumber { get; set; }
        public string NetworkReference { get; set; }
        public bool IsEnableRefund { get; set; }
    }

    /// <summary>A card refund at the card host: the host's reference of the original transaction and the amount in minor units.</summary>
    public class CardRefundReq : ExternalRequestBase
    {
        public string OriginalReference { get; set; }
        public long Amount { get; set; }
        public int? Currency { get; set; }
    }

    public class CardRefundRes : ExternalResponseBase
    {
        public string ActionCode { get; set; }
        public string Message { get; set; }
    }
}
