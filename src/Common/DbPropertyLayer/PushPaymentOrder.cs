/*
 * Describes a payment order that a merchant's system pushes, with its amount, currency and payer
 * contact, and its type and status from PushPaymentOrderEnums. It also records the transaction
 * that paid it (TxnId) and, where set, an earlier transaction (OriginalTxnId).
 */
using Common.Constants;
using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A payment order that a merchant's system pushes to its terminal in the merchant app.</summary>
    public class PushPaymentOrder
    {
        public long Id { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string Email { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNumber { get; set; }
        public long? OriginalTxnId { get; set; }
        public PushPaymentOrderEnums.PushOrderTxnType TxnType { get; set; }
        public PushPaymentOrderEnums.PushOrderStatus Status { get; set; }
        public long? TxnId { get; set; }
        /// <summary>
        /// ExpiryDateTime is required, while CreationTime and UpdateTime are nullable, so only the
        /// expiry is always present.
        /// </summary>
        public DateTime ExpiryDateTime { get; set; }
        public int TerminalNodeId { get; set; }
        public int MerchantRefId { get; set; }
        public DateTime? CreationTime { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
