/*
 * Builds the bank-wide financial summary: totals for a bank and date range, plus one page of order
 * transactions across its merchants. CheckRequiredFields checks only the paging values.
 * ExecuteInternal reads the bank's transfer-after-delivery days setting and the rounding factor,
 * runs the totals query and the page query, and scales the totals back to decimal amounts.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common;
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.FinancialTransactions.Operation;
    using DBHelper;
    using Framework.Core;
    using Framework.Manager;
    using System;

    public class FinancialTransactionsOperationService : FinancialTransactionsOperationService<CalculateTotalsReq, CalculateTotalsRes> 
    { }

    public class FinancialTransactionsOperationService<T, R> : PayLinkOperationBase<T, R>
       where T : CalculateTotalsReq, new()
       where R : CalculateTotalsRes, new()
    {
        protected override void CheckRequiredFields(T requestParameter)
        {
            // Both PageSize and PageNumber must be at least 1; either failure is a business
            // exception.
            if (requestParameter.PageSize < 1)
                throw new SOLRANEXBusinessException(MwServerConstants.PageSizeInvalidValue);

            if (requestParameter.PageNumber < 1)
                throw new SOLRANEXBusinessException(MwServerConstants.PageNumberInvalidValue);
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // A missing or non-numeric setting gives 0 days without any error.
            int.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MomoPayTransferAfterDeliveryDays, requestParameter.BankId), out int daysAfterDelivery);

            // Scaling factor of 10 raised to the precision, for example 100 for 2.
            int rounder = (int)Math.Pow(10, EnvironmentSettings.AmountRoundingPrecision);
            // Totals depend only on the bank and the dates; the other filters and the paging do
            // not change them.
            Common.DbPropertyLayer.FinancialTransactions.Operation.CalculateTotals calculateTotals = FinancialTransactionsOperationDbHelper.GetCalculateTotals(new Common.DbPropertyLayer.FinancialTransactions.Operation.CalculateTotals_Model
            {
                BankId = requestParameter.BankId,
                DateFrom = requestParameter.DateFrom,
                DateTo = requestParameter.DateTo
            });
            // The page query receives every filter, the paging values, the days setting and the
            // rounder.
            PaginatedResult<OrderTransactionsDTO> orderTransactions = FinancialTransactionsOperationDbHelper.GetOrderTransactions(new Common.DbPropertyLayer.FinancialTransactions.Operation.CalculateTotals_Model
            {
                OrderId = requestParameter.OrderId,
                MerchantName = requestParameter.MerchantName,
                MerchantMobileNumber = requestParameter.MerchantMobileNumber,
                TransactionType = requestParameter.TransactionType,
                Platform = requestParameter.Platform,
                DateFrom = requestParameter.DateFrom,
                DateTo = requestParameter.DateTo,
                BankId = requestParameter.BankId,
                PageSize = requestParameter.PageSize,
                PageNumber = requestParameter.PageNumber
            }, daysAfterDelivery, rounder);


            if (calculateTotals != null)
            {
                // Each total is divided as a decimal, so 250000 with a rounder of 100 becomes
                // 2500.00.
                responseParameter.TotalSales = calculateTotals.TotalSales / (decimal)rounder;
                responseParameter.AvailableBalance = calculateTotals.AvailableBalance / (decimal)rounder;
                responseParameter.TotalMerchantSettlement = calculateTotals.TotalMerchantSettlement / (decimal)rounder;
                responseParameter.TotalCustomerRefund = calculateTotals.TotalCustomerRefund / (decimal)rounder;
                responseParameter.TotalReturnsAfterSettlement = calculateTotals.TotalReturnsAfterSettlement / (decimal)rounder;
            }

            // A null page leaves OrderTransactions at its default; Success is set in every case.
            if (orderTransactions != null)
                responseParameter.OrderTransactions = orderTransactions;

            responseParameter.Success = true;
        }
    }
}
