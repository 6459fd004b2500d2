using Common.Constants;
using Common.Exceptions;
using Common.Message.EBCMessages;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;

namespace Framework.Core
{
    /// <summary>
    /// Whether a refund of Amount (minor units) may be made of the transaction: its type takes refunds, it is not refunded
    /// already (or its bank takes several refunds of a transaction and some of it is left), and the amount is within what is
    /// left of it, with its tips and, where the bank refunds them, its convenience fees. Throws when not.
    /// </summary>
    public class CheckTransactionForRefund
    {
        public void ExecuteOperation(CheckTransactionForRefundReq request)
        {
            bool enableMultiRefund = SysConfigurationManager.EnableMultiRefundTransactionPerBank(request.BankId.GetValueOrDefault());
            var host = request.HostRefId == null ? null : MWServer.Instance.HostsFactory.GetHost(request.HostRefId.Value);
            if (!TransactionTypeUtility.RefundEnabled(request.TxnTypeId, request.IsRefunded, enableMultiRefund, request.TransactionAmount,
                request.TotalAmountRefunded, host?.MessageFormat ?? default(MessageFormat), request.TxnDate))
            {
                throw new SOLRANEXBusinessException(request.IsRefunded ? MwServerConstants.TransactionAlreadyRefunded : MwServerConstants.TransactionIsNotValidToRefund);
            }
            decimal left = request.TransactionAmount - request.TotalAmountRefunded;
            var amsTransaction = AMSTransactionsDBHelper.GetAMSTransactionByTxnId(request.TransactionId);
            if (amsTransaction != null)
            {
                left += amsTransaction.Tips + (CheckEnableRefundWithConvFees(request.TxnTypeId, request.HostRefId, request.BankId) ? amsTransaction.ConvFees : 0);
            }
            if (request.Amount <= 0)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransactionRefundAmount);
            }
            if (request.Amount > left)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.RefundAmountExceedsRemaining);
            }
        }

        /// <summary>Whether the bank gives back the convenience fees of a refunded transaction (EnableRefundWithConvFees).</summary>
        public bool CheckEnableRefundWithConvFees(int txnTypeId, int? hostRefId, int? bankId)
        {
            return SysConfigurationManager.GetConfParamBool(ConfParameterConstants.EnableRefundWithConvFees, bankId);
        }
    }
}
