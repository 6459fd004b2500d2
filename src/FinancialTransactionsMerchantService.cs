/*
 * Builds a merchant's financial summary: totals for a date range and platform, plus one page of
 * filtered order transactions. CheckRequiredFields validates the paging values and loads the
 * merchant into a field that ExecuteInternal depends on. Amounts from the totals query are stored
 * as scaled integers and divided by 10 raised to AmountRoundingPrecision before they are returned.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common;
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.FinancialTransactions.Merchant;
    using DBHelper;
    using Framework.Core;
    using System;

    public class FinancialTransactionsMerchantService : FinancialTransactionsMerchantService<CalculateTotalsReq, CalculateTotalsRes> 
    { }

    public class FinancialTransactionsMerchantService<T, R> : PayLinkOperationBase<T, R>
       where T : CalculateTotalsReq, new()
       where R : CalculateTotalsRes, new()
    {
        /// <summary>
        /// Loaded during validation, which throws if it stays null, so ExecuteInternal can read
        /// MerchantRefId without a check.
        /// </summary>
        private Merchant merchant;

        protected override void CheckRequiredFields(T requestParameter)
        {
            // PageSize and PageNumber must both be at least 1. These two checks raise
            // System.SystemException rather than the business exception used for a missing
            // merchant.
            if (requestParameter.PageSize < 1)
                throw new SystemException(MwServerConstants.PageSizeInvalidValue);

            if (requestParameter.PageNumber < 1)
                throw new SystemException(MwServerConstants.PageNumberInvalidValue);

            // A blank MerchantId skips the lookup, leaving merchant null so the next check rejects
            // the request.
            if ( !string.IsNullOrWhiteSpace(requestParameter.MerchantId))
            merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false); 

            if (merchant == null)
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotExistsError);
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Scaling factor, for example 100 when the precision is 2.
            int rounder = (int)Math.Pow(10, EnvironmentSettings.AmountRoundingPrecision);
            // The totals query uses only the merchant, the dates and the platform; the order, type
            // and status filters and the paging do not affect it.
            Common.DbPropertyLayer.FinancialTransactions.Merchant.CalculateTotals calculateTotals = FinancialTransactionsMerchantDbHelper.GetCalculateTotals(new Common.DbPropertyLayer.FinancialTransactions.Merchant.CalculateTotals_Model
            {
                MerchantRefId = merchant.MerchantRefId,
                DateFrom = requestParameter.DateFrom,
                DateTo = requestParameter.DateTo,
                Platform = requestParameter.Platform
            });

            // The page query receives every filter plus the paging values and the rounder.
            PaginatedResult<OrderTransactionsDTO> orderTransactions = FinancialTransactionsMerchantDbHelper.GetOrderTransactions(new Common.DbPropertyLayer.FinancialTransactions.Merchant.CalculateTotals_Model
            {
                OrderId = requestParameter.OrderId,
                TransactionType = requestParameter.TransactionType,
                Platform = requestParameter.Platform,
                TransactionStatus = requestParameter.TransactionStatus,
                DateFrom = requestParameter.DateFrom,
                DateTo = requestParameter.DateTo,
                MerchantRefId = merchant.MerchantRefId,
                PageSize = requestParameter.PageSize,
                PageNumber = requestParameter.PageNumber
            }, rounder);

            if (calculateTotals != null)
            {
                // The decimal cast keeps the fraction, so a stored 12345 with a rounder of 100
                // becomes 123.45.
                responseParameter.AvailableBalance = calculateTotals.AvailableBalance / (decimal)rounder;
                responseParameter.TotalSales = calculateTotals.TotalSales / (decimal)rounder;
                responseParameter.TotalTransfer = calculateTotals.TotalTransfer / (decimal)rounder;
                responseParameter.TotalCustomerRefund = calculateTotals.TotalCustomerRefund / (decimal)rounder;
                responseParameter.PendingMerchantRefunds = calculateTotals.PendingMerchantRefunds / (decimal)rounder;
            }

            // A null page leaves OrderTransactions at its default; Success is set in every case.
            if (orderTransactions != null)
                responseParameter.OrderTransactions = orderTransactions;

            responseParameter.Success = true;
        }
    }
}
