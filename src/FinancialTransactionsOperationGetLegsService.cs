/*
 * Returns the settlement breakdown of one transaction: total, logistic partner settlement,
 * merchant settlement, logistic fees and marketplace commission. CheckRequiredFields first
 * confirms the transaction exists and raises TransactionNotFound otherwise. ExecuteInternal then
 * queries the legs by the same id.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.FinancialTransactions;
    using DBHelper;
    using Framework.Core;

    public class FinancialTransactionsOperationGetLegsService : FinancialTransactionsOperationGetLegsService<GetLegsReq, GetLegsRes> 
    { }

    public class FinancialTransactionsOperationGetLegsService<T, R> : PayLinkOperationBase<T, R>
       where T : GetLegsReq, new()
       where R : GetLegsRes, new()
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
            Common.DbPropertyLayer.FinancialTransactions.Operation.Legs legs = FinancialTransactionsOperationDbHelper.GetLegs(requestParameter.TransactionId);
            // If no legs are found, the amounts keep their defaults but the call still succeeds.
            if (legs != null)
            {
                responseParameter.Total = legs.Total;
                responseParameter.LogisticPartnerSettlement = legs.LogisticPartnerSettlement;
                responseParameter.MerchantSettlement = legs.MerchantSettlement;
                responseParameter.LogisticFees = legs.LogisticFees;
                responseParameter.MarketplaceCommission = legs.MarketplaceCommission;
            }

            // The request's id is echoed back as a string whether or not legs were found.
            responseParameter.TransactionId = requestParameter.TransactionId.ToString();
            responseParameter.Success = true;
        }
    }
}
