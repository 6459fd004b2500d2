/*
 * Messages for push payment orders sent to the merchant app: creating one, reading its status or
 * details, cancelling it, and the PushOrderData payload that marks a notification as a push order.
 * The order is named by the long OrderId that PushPaymentOrderRes returns, which the status,
 * details and cancel requests send back. TxnType and Status use enums from PushPaymentOrderEnums,
 * so the sender and the app share one set of values.
 */
using Common.Constants;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A payment order pushed to the merchant app; ExpiryDateTime is "yyyyMMddHHmm" (default one hour).</summary>
    public class PushPaymentOrderReq : PayLinkRequestBase
    {
        public decimal AmountTrxn { get; set; }
        public int Currency { get; set; }
        public string ExpiryDateTime { get; set; }
        public PushPaymentOrderEnums.PushOrderTxnType TxnType { get; set; }
        /// <summary>
        /// Nullable; the status response reports it as the same long, while PushOrderDetailsRes
        /// gives the original transaction as the string OriginalTxnRef instead.
        /// </summary>
        public long? OriginalTxnId { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
    }

    public class PushPaymentOrderRes : PayLinkResponseBase
    {
        public long OrderId { get; set; }
    }

    /// <summary>Tells the merchant app that a push order is waiting.</summary>
    public class PushOrderData
    {
        public bool IsPushOrder { get; set; }
        public long OrderId { get; set; }
    }

    /// <summary>
    /// Sends back the OrderId from PushPaymentOrderRes.
    /// </summary>
    public class PushOrderStatusReq : PayLinkRequestBase
    {
        public long OrderId { get; set; }
    }

    /// <summary>
    /// Adds Status, TxnId and the three time strings to the fields of PushOrderDetailsRes.
    /// </summary>
    public class PushOrderStatusRes : PayLinkResponseBase
    {
        public long OrderId { get; set; }
        public decimal AmountTrxn { get; set; }
        public int Currency { get; set; }
        public string MerchantReference { get; set; }
        public PushPaymentOrderEnums.PushOrderTxnType TxnType { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public long? OriginalTxnId { get; set; }
        public PushPaymentOrderEnums.PushOrderStatus Status { get; set; }
        /// <summary>
        /// Nullable, so an order with no transaction yet reports null here.
        /// </summary>
        public long? TxnId { get; set; }
        /// <summary>
        /// The three times are strings with no format fixed in this class.
        /// </summary>
        public string ExpiryDateTime { get; set; }
        public string CreationTime { get; set; }
        public string UpdateTime { get; set; }
    }

    public class PushOrderDetailsReq : PayLinkRequestBase
    {
        public long OrderId { get; set; }
    }

    /// <summary>
    /// Holds the same fields as LastPushOrderRes.
    /// </summary>
    public class PushOrderDetailsRes : PayLinkResponseBase
    {
        public long OrderId { get; set; }
        public decimal AmountTrxn { get; set; }
        public int Currency { get; set; }
        public string MerchantReference { get; set; }
        public PushPaymentOrderEnums.PushOrderTxnType TxnType { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string OriginalTxnRef { get; set; }
    }

    public class CancelPushOrderReq : PayLinkRequestBase
    {
        public long OrderId { get; set; }
    }

    /// <summary>
    /// Empty, so the outcome of a cancel travels only in PayLinkResponseBase.
    /// </summary>
    public class CancelPushOrderRes : PayLinkResponseBase
    {
    }
}
