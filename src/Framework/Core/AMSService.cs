using Common.Constants;
using Framework.Manager;
using SOLRANEX.DBHelper;

namespace Framework.Core
{
    /// <summary>The merchant's settlement figures of a transaction (minor units).</summary>
    public class AMSService
    {
        /// <summary>The discount taken of a settled transaction: what its payer paid less what the merchant is settled; 0 when not settled.</summary>
        public decimal GetMDRValue(long txnId)
        {
            var amsTransaction = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(txnId);
            var txn = amsTransaction == null ? null : TransactionDBHelper.GetTransaction(txnId);
            return txn == null ? 0 : txn.Amount.GetValueOrDefault() + amsTransaction.Tips + amsTransaction.ConvFees - amsTransaction.NetAmount;
        }

        /// <summary>The acquirer's fees of an amount: the bank's AcquirerFeesPercentage of it; 0 when the bank sets none.</summary>
        public decimal GetAcquirerFees(decimal amount, int merchantRefId, int? bankId, int txnTypeId, int? currencyId)
        {
            decimal percentage;
            return decimal.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.AcquirerFeesPercentage, bankId), out percentage)
                ? amount * percentage / 100 : 0;
        }
    }
}
