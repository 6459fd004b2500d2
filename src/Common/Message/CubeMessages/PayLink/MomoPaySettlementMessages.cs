/*
 * Handles settlement of MoMo Pay orders split into a master transaction and sub-merchant shares.
 * One request checks the transfer status of a child merchant's share, another triggers the
 * transfer after delivery with a callback URL, and CubeRefundReq refunds a share by card. The
 * status and transfer replies carry only base fields.
 */
namespace Common.Message.CubeMessages.PayLink
{
    public class MomoPayCheckTransferStatusReq : PayLinkRequestBase
    {
        /// <summary>
        /// The child merchant is a decimal id and the master transaction a long, the same types as
        /// in MomoPayTransferAfterDeliveryServiceReq.
        /// </summary>
        public decimal ChildMerchantId { get; set; }
        public long MasterTransactionId { get; set; }
    }

    public class MomoPayCheckTransferStatusRes : PayLinkResponseBase
    {
    }

    public class MomoPayTransferAfterDeliveryServiceReq : PayLinkRequestBase
    {
        public long MasterTransactionId { get; set; }
        public decimal ChildMerchantId { get; set; }
        public string CallBackRequestURL { get; set; }
    }

    public class MomoPayTransferAfterDeliveryServiceRes : PayLinkResponseBase
    {
    }

    /// <summary>A card refund of a sub-merchant's share of a master transaction; amounts in minor units.</summary>
    public class CubeRefundReq
    {
        /// <summary>
        /// MerchantId and TerminalId are decimals here, while the settlement requests above
        /// identify the merchant as ChildMerchantId.
        /// </summary>
        public decimal MerchantId { get; set; }
        public decimal TerminalId { get; set; }
        public long TransactionId { get; set; }
        public long MasterTransactionId { get; set; }
        /// <summary>
        /// In minor units, so 12.50 in a currency with two decimal places is sent as 1250. The
        /// delivery, logistic fee, commission and discount parts are given as separate fields.
        /// </summary>
        public long TransactionAmount { get; set; }
        public long TransactionDeliveryAmount { get; set; }
        public long TransactionLogisticFees { get; set; }
        public long TransactionCommissionAmount { get; set; }
        public long TransactionDiscountAmount { get; set; }
    }

    public class CubeRefundRes : PayLinkResponseBase
    {
        public string ActionCode { get; set; }
        /// <summary>
        /// A string in the reply, although the request's TransactionId is a long.
        /// </summary>
        public string TransactionId { get; set; }
    }
}
