using Common.Constants;
using Framework.Manager;
using System;
using System.Linq;

namespace SOLRANEX.Utilities
{
    public static class TransactionTypeUtility
    {
        /// <summary>What a transaction adds to the merchant's day: amount, fee and tip when approved, negative for a refund, else 0
        /// (an authorisation adds nothing; its capture does).</summary>
        public static decimal SumTotalNet(decimal? amount, decimal? feeAmount, decimal? tipAmount, int txnTypeId, int? responseCode, bool isRefund)
        {
            if (responseCode != (int)ResponseCode.SUCCESSFUL_TRANSACTION || txnTypeId == (int)CardTransactionType.Authorization)
            {
                return 0;
            }
            decimal total = (amount ?? 0) + (feeAmount ?? 0) + (tipAmount ?? 0);
            return isRefund || CacheManager.Instance.TransactionTypesList.Any(t => t.TransactionTypeId == txnTypeId && t.IsRefund) ? -total : total;
        }

        /// <summary>
        /// Whether a transaction of the type can be refunded (again): the type has a refund type, and the transaction is not
        /// refunded yet, or its bank takes several refunds and they have not given back its amount. The host's format and the
        /// date do not restrict refunds here.
        /// </summary>
        public static bool RefundEnabled(int txnTypeId, bool isRefunded, bool enableMultiRefund, decimal transactionAmount, decimal totalAmountRefunded,
            MessageFormat messageFormat, DateTime? txnDate)
        {
            return RefundTypeOf(txnTypeId) > 0 && (!isRefunded || (enableMultiRefund && totalAmountRefunded < transactionAmount));
        }

        /// <summary>The refund type of the channel of a type that is not a refund itself; 0 when there is none, and for an
        /// authorisation, which is captured or voided instead.</summary>
        public static int RefundTypeOf(int txnTypeId)
        {
            var types = CacheManager.Instance.TransactionTypesList;
            var type = types.FirstOrDefault(t => t.TransactionTypeId == txnTypeId);
            return type == null || type.IsRefund || txnTypeId == (int)CardTransactionType.Authorization ? 0
                : types.Where(t => t.IsRefund && t.TransactionChannel == type.TransactionChannel).Select(t => t.TransactionTypeId).FirstOrDefault();
        }
    }
}
