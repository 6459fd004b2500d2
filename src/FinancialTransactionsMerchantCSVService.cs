/*
 * Exports one merchant's order transactions for a CSV file. The merchant is resolved from the
 * numeric MerchantId string into a shared field. The request filters, the merchant's MerchantRefId
 * and an amount rounding factor are then passed to the DB helper. When MerchantId is blank or
 * matches no merchant, the response comes back without Success being set.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common;
    using Common.DbPropertyLayer;
    using Common.Message.FinancialTransactions.Merchant;
    using DBHelper;
    using Framework.Core;
    using System;
    using System.Collections.Generic;

    public class FinancialTransactionsMerchantCSVService : FinancialTransactionsMerchantCSVService<CSVFileReq, CSVFileRes> 
    { }

    public class FinancialTransactionsMerchantCSVService<T, R> : PayLinkOperationBase<T, R>
       where T : CSVFileReq, new()
       where R : CSVFileRes, new()
    {
        /// <summary>
        /// Merchant resolved from the request. It is written by both CheckRequiredFields and
        /// ExecuteInternal and read only in ExecuteInternal.
        /// </summary>
        private Merchant merchant;

        protected override void CheckRequiredFields(T requestParameter)
        {
            // Validation only loads the merchant; a blank id or unknown merchant is not rejected
            // here.
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantId))
                merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Scaling factor of 10 raised to the configured precision, for example 100 for a
            // precision of 2. The int cast truncates the double returned by Math.Pow.
            int rounder = (int)Math.Pow(10, EnvironmentSettings.AmountRoundingPrecision);

            // The merchant is loaded again here, so the lookup runs twice per request when
            // MerchantId is set. Convert.ToDecimal throws on a non-numeric id.
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantId))
                merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);

            if (merchant != null)
            {
                List<OrderTransactionsDTO> orderTransactions = FinancialTransactionsMerchantDbHelper.ExportToCSV(new Common.DbPropertyLayer.FinancialTransactions.Merchant.ExportToCSV_Model 
                { 
                    OrderId = requestParameter.OrderId,
                    TransactionType = requestParameter.TransactionType,
                    Platform = requestParameter.Platform,
                    TransactionStatus = requestParameter.TransactionStatus,
                    DateFrom = requestParameter.DateFrom,
                    DateTo = requestParameter.DateTo,
                    MerchantRefId = merchant.MerchantRefId
                }, rounder);

                // A null result leaves OrderTransactionsRes at its default while Success is still
                // set.
                if (orderTransactions != null)
                    responseParameter.OrderTransactionsRes = orderTransactions;

                responseParameter.Success = true;
            }
        }
    }
}
