using Common.Constants;
using Common.Message.BalanceManagement;
using SOLRANEX.DBHelper;

namespace Framework.Core
{
    /// <summary>
    /// The refunds under way of a transaction: a refund holds its amount (MessageTypeID 0) while it is sent, so that refunds
    /// sent at the same time cannot give back more than the transaction, and releases it (1) when the host has answered.
    /// </summary>
    public class ValidateRefundShadowBalance
    {
        public ValidateRefundShadowBalanceRes RefundShadowBalanceCheck(ValidateRefundShadowBalanceReq request)
        {
            decimal amount = decimal.Parse(request.TxnAmount);
            bool held = TransactionDBHelper.HoldRefundShadowAmount(request.Transaction.ID, request.MessageTypeID == 0 ? amount : -amount);
            return new ValidateRefundShadowBalanceRes { Success = held, ErrorMessage = held ? null : MwServerConstants.RefundAmountExceedsRemaining };
        }
    }
}
