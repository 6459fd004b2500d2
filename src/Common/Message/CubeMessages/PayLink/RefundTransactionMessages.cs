namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>
    /// A refund of an approved transaction, named by TxnId (or SystemReference) or by NetworkReference (or RefNumber); Amount in
    /// major units, or AmountTrxn in minor units. A card refund without a stored card token carries the card of the sale.
    /// </summary>
    public class ConfirmRefundTransferPayLinkReq : PayLinkRequestBase
    {
        public long TxnId { get; set; }
        public long SystemReference { get; set; }
        public string NetworkReference { get; set; }
        public string RefNumber { get; set; }
        public string MerchantReference { get; set; }
        public string RefundReason { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountTrxn { get; set; }
        public string PAN { get; set; }
        public string CVV2 { get; set; }
        public string DateExpiration { get; set; }
        public string CardHolderName { get; set; }
        public string PushOrderId { get; set; }
        public string ClientId { get; set; }
        public bool IsMobileSDK { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class ConfirmRefundTransferPayLinkRes : PayLinkResponseBase
    {
        public int DecimalFraction { get; set; }
        public string TxnDate { get; set; }
        public string RefNumber { get; set; }
        public string ReceiverAccountNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
        public long? SystemReference { get; set; }
        public string NetworkReference { get; set; }
        public string MerchantReference { get; set; }
        public string ActionCode { get; set; }
        public string AuthCode { get; set; }
        public string ReceiptNumber { get; set; }
        public int SystemTxnId { get; set; }
        public string ExternalTxnId { get; set; }
        public bool IsEnableRefund { get; set; }
    }
}
