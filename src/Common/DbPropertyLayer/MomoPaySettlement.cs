using Common.Constants;
using System;

namespace Common.DbPropertyLayer
{
    /// <summary>The account-management record of a merchant's leg of a transaction: its net amount in minor units and whether it was paid out.</summary>
    public class AMSTransactions
    {
        public long? TxnId { get; set; }
        public int? MerchantRefID { get; set; }
        public long NetAmount { get; set; }
        public bool IsSettled { get; set; }
        /// <summary>The convenience fees and tips the payer paid on top, in minor units.</summary>
        public long ConvFees { get; set; }
        public long Tips { get; set; }
    }

    /// <summary>
    /// A sub-merchant's share of a master MoMo Pay transaction (IsRefund false, DeliveryOriginalId its own Id), or a refund of
    /// that share (IsRefund true, DeliveryOriginalId the share's Id); amounts in minor units.
    /// </summary>
    public class MomoPaySettelmentAfterDelivery
    {
        public long Id { get; set; }
        public long MasterTransactionId { get; set; }
        public long? TransactionId { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public long? DeliveryOriginalId { get; set; }
        public bool IsRefund { get; set; }
        public bool IsSettled { get; set; }
        public long Amount { get; set; }
        public long DeliveryAmount { get; set; }
        public long? LogisticFeesAmount { get; set; }
        public long? CommissionAmount { get; set; }
        public long? DiscountAmount { get; set; }
    }

    /// <summary>A transfer of a sub-merchant's share, queued after delivery and paid out by MomoPayTransferAfterDeliveryBgJob; amounts in minor units.</summary>
    public class MomoPayTransferAfterDeliveryStatus
    {
        public long Id { get; set; }
        public long TransactionId { get; set; }
        public DateTime TransferDateTime { get; set; }
        public MomoPayTransferAfterDeliveryStatusEum Status { get; set; }
        public string CallBackRequestURL { get; set; }
        public int CurrencyId { get; set; }
        public long MerchantRefId { get; set; }
        public int BankId { get; set; }
        public bool IsSettled { get; set; }
        public long NetAmount { get; set; }
        public long RefundAmount { get; set; }
        public long RefundDeliveryAmount { get; set; }
        public long RefundedLogisticFees { get; set; }
        public long? RefundedCommissionAmount { get; set; }
        public int? HoldReason { get; set; }
        public Guid? SettlementTransactionId { get; set; }
        public Guid? HoldRequestRefId { get; set; }
        public long? RetryId { get; set; }
    }

    /// <summary>A refund of a settled share kept until the merchant's pending MoMo refund or transfer ends.</summary>
    public class MomoPayHoldRefundRequest
    {
        public long MasterTransactionId { get; set; }
        public long TransactionID { get; set; }
        public int MerchantRefID { get; set; }
        public int TerminalNodeId { get; set; }
        public long RefundTransactionAmount { get; set; }
        public RefundRequestStatus Status { get; set; }
    }

    /// <summary>The few merchant fields CacheManager.MerchantList holds.</summary>
    public class CachedMerchant
    {
        public int MerchantRefId { get; set; }
        public decimal MerchantId { get; set; }
        public int? BankId { get; set; }
        public bool IsMomoPay { get; set; }
        public long? MomoPayAccountId { get; set; }
    }
}
