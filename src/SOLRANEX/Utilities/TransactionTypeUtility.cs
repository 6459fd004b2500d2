using Common.Constants;
using Framework.Manager;
using System;
using System.Linq;

namespace SOLRANEX.Utilities
{
    public static class TransactionTypeUtility
    {
        /// <summary>What a transaction adds to the merchant's day: amount, fee and tip when approved, negative for a refund, else 0.</summary>
        public static decimal SumTotalNet(decimal? amount, decimal? feeAmount, decimal? tipAmount, int txnTypeId, int? responseCode, bool isRefund)
        {
            if (responseCode != (int)ResponseCode.SUCCESSFUL_TRANSACTION)
            {
                return 0;
            }
            decimal total = (amount ?? 0) + (feeAmount ?? 0) + (tipAmount ?? 0);
            return isRefund || CacheManager.Instance.TransactionTypesList.Any(t => t.TransactionTypeId == txnTypeId && t.IsRefund) ? -total : total;
        }

        /// <summary>
        /// Whether an approved transaction can still be refunded: it is no refund itself, it is not fully refunded, and nothing
        /// was refunded of it yet unless the bank takes several refunds of one transaction.
        /// </summary>
        public static bool RefundEnabled(int txnTypeId, bool isRefunded, bool isEnableMultiRefund, decimal totalAmount, decimal totalAmountRefunded,
            MessageFormat messageFormat, DateTime? date)
        {
            var type = CacheManager.Instance.TransactionTypesList.FirstOrDefault(t => t.TransactionTypeId == txnTypeId);
            if (type == null || type.IsRefund || isRefunded || totalAmountRefunded >= totalAmount)
            {
                return false;
            }
            return isEnableMultiRefund || totalAmountRefunded == 0;
        }
    }
}
