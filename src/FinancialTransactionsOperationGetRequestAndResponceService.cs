/*
 * Returns the stored request and response records of one transaction. CheckRequiredFields confirms
 * the transaction exists and raises TransactionNotFound otherwise. ExecuteInternal then reads the
 * records for the same id.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.FinancialTransactions;
    using DBHelper;
    using Framework.Core;

    public class FinancialTransactionsOperationGetRequestAndResponceService : FinancialTransactionsOperationGetRequestAndResponceService<RequestAndResponceReq, RequestAndResponceRes> 
    { }

    public class FinancialTransactionsOperationGetRequestAndResponceService<T, R> : PayLinkOperationBase<T, R>
       where T : RequestAndResponceReq, new()
       where R : RequestAndResponceRes, new()
    {
        /// <summary>
        /// Set only by the existence check; ExecuteInternal never reads it.
        /// </summary>
        Transaction transaction = null;

        protected override void CheckRequiredFields(T requestParameter)
        {
            transaction = TransactionDBHelper.GetTransaction(requestParameter.TransactionId);

            if (transaction == null)
                throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            System.Collections.Generic.List<Common.DbPropertyLayer.FinancialTransactions.Operation.RequestAndResponce> list = FinancialTransactionsOperationDbHelper.GetRequestAndResponce(requestParameter.TransactionId);
            // A null list leaves RequestsAndResponces at its default, and Success is still set to
            // true.
            if (list != null)
            {
                responseParameter.RequestsAndResponces = list;
            }
            responseParameter.Success = true;
        }
    }
}
