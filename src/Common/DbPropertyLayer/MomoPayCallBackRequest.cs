/*
 * Holds two shapes for a MoMo request that awaits its outcome: the stored row keyed by IdGuid, and
 * the in-memory entry that falls due at RunTime. Both carry the amount and its split into
 * delivery, logistic fee, commission and discount parts as long values. CallBackType and
 * CallBackStatus hold the numbers of MomoPayCallBackTypes and MomoPayCallBackStatuses.
 */
using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A request made to MTN MoMo whose outcome comes back later, by its reference id.</summary>
    public class MomoPayCallBackRequest
    {
        public Guid IdGuid { get; set; }
        public int CallBackType { get; set; }
        public int CallBackStatus { get; set; }
        public string MobileNumber { get; set; }
        public int? MerchantRefId { get; set; }
        public int? HostRefId { get; set; }
        public string RequestStr { get; set; }
        public string ResponseStr { get; set; }
        public int? TerminalNodeId { get; set; }
        public long? TransactionId { get; set; }
        public long? MasterTransactionId { get; set; }
        public string MerchantReference { get; set; }
        /// <summary>
        /// TransactionAmount is nullable here but not in PendingRequest, so copying it with .Value
        /// throws InvalidOperationException when the row has no amount.
        /// </summary>
        public long? TransactionAmount { get; set; }
        public long? TransactionDeliveryAmount { get; set; }
        public long? TransactionLogisticFees { get; set; }
        public long? TransactionCommissionAmount { get; set; }
        public long? TransactionDiscountAmount { get; set; }
    }

    /// <summary>A MoMo request waiting, in memory, for its outcome to be fetched after RunTime.</summary>
    public class PendingRequest
    {
        /// <summary>
        /// RunTime has no time-zone rule of its own, so whoever writes it and whoever reads it must
        /// use the same DateTimeKind.
        /// </summary>
        public DateTime RunTime { get; set; }
        public int CallBackType { get; set; }
        public string AuthReqId { get; set; }
        public string MobileNumber { get; set; }
        public string FBToken { get; set; }
        public string CallBackURL { get; set; }
        public int HostId { get; set; }
        public int CallBackStatus { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public long? TransactionId { get; set; }
        public long MasterTransactionId { get; set; }
        public string MerchantReference { get; set; }
        public long TransactionAmount { get; set; }
        public long? TransactionDeliveryAmount { get; set; }
        public long? TransactionLogisticFees { get; set; }
        public long? TransactionCommissionAmount { get; set; }
        public long? TransactionDiscountAmount { get; set; }
    }
}
