/*
 * MoMo Pay messages: a status check by reference GUID, a refund transfer split across
 * sub-merchants, a per-sub-merchant refund service call, and settling a merchant's refund debt
 * against unsettled transfers. The PayLink types reuse PayLinkRequestBase and PayLinkResponseBase.
 */
using Common.Message.CubeMessages.PayLink;
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace Common.Message.MoMoPayManagement
{
    public class MomoPayCheckStatusReq : PayLinkRequestBase
    {
        /// <summary>
        /// A Guid, while MomoPayRefundTransferRes returns ReferenceId as a string.
        /// </summary>
        public Guid ReferenceId { get; set; }
    }

    public class MomoPayCheckStatusRes : PayLinkResponseBase
    {
        /// <summary>
        /// The raw HTTP status code, with the body kept as text in ResponseStr.
        /// </summary>
        public System.Net.HttpStatusCode ResponseCode { get; set; }
        public string ResponseStr { get; set; }
    }

    /// <summary>What one sub-merchant gives back, in major units.</summary>
    public class RefundMerchant
    {
        public decimal MerchantId { get; set; }
        public decimal TerminalId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// The four breakdown amounts are nullable, while Amount always has a value.
        /// </summary>
        public decimal? DeliveryAmount { get; set; }
        public decimal? LogisticFees { get; set; }
        public decimal? CommissionAmount { get; set; }
        public decimal? DiscountAmount { get; set; }
    }

    public class MomoPayRefundTransferReq : PayLinkRequestBase
    {
        /// <summary>
        /// Nullable here, but a non-nullable long in MTNRefundReq.
        /// </summary>
        public long? TransactionId { get; set; }
        public decimal Amount { get; set; }
        public List<RefundMerchant> RefundMerchants { get; set; }
    }

    public class MomoPayRefundTransferRes : PayLinkResponseBase
    {
        public string ReferenceId { get; set; }
        public string TransactionId { get; set; }
    }

    /// <summary>A MoMo refund of a sub-merchant's share, against the request to pay ReferenceForR2P; amounts in minor units.</summary>
    public class MomoPayRefundServiceReq
    {
        /// <summary>
        /// Both the master transaction and the sub-merchant's transaction are named.
        /// </summary>
        public long MasterTransactionId { get; set; }
        public long TransactionId { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public Guid ReferenceForR2P { get; set; }
        /// <summary>
        /// Each part of the refund is a separate long, matching the nullable decimal parts of
        /// RefundMerchant.
        /// </summary>
        public long TransactionAmount { get; set; }
        public long TransactionDeliveryAmount { get; set; }
        public long TransactionLogisticFees { get; set; }
        public long TransactionCommissionAmount { get; set; }
        public long TransactionDiscountAmount { get; set; }
    }

    public class MomoPayRefundServiceRes : PayLinkResponseBase
    {
        public Guid ReferenceId { get; set; }
    }

    /// <summary>A settled sub-merchant's refund debt, in minor units, to be taken from its transfers not yet paid.</summary>
    public class SettleMerchantWithOVAReq
    {
        /// <summary>
        /// Balance and debt are longs, like the refund service amounts.
        /// </summary>
        public long MerchantBalance { get; set; }
        public long MerchantDebt { get; set; }
        public int MerchantRefId { get; set; }
        /// <summary>
        /// The transfers to be settled against the debt are passed in whole.
        /// </summary>
        public List<MomoPayTransferAfterDeliveryStatus> MerchantTransferNonSettleRequests { get; set; }
        public int TerminalNodeId { get; set; }
        public long MasterTransactionId { get; set; }
        public long TransactionId { get; set; }
        public int BankId { get; set; }
    }

    /// <summary>
    /// Adds nothing to PayLinkResponseBase.
    /// </summary>
    public class SettleMerchantWithOVARes : PayLinkResponseBase
    {
    }
}
