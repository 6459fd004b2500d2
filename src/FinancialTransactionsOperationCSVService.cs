/*
 * Exports order transactions across the merchants of one bank for a CSV file. Filters are order,
 * merchant name and mobile, transaction type, platform and date range. The bank's
 * MomoPayTransferAfterDeliveryDays setting and the amount rounding factor are passed to the DB
 * helper with these filters. Success is always set to true.
 */
namespace SOLRANEX.PayLinkManagement
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Message.FinancialTransactions.Operation;
    using DBHelper;
    using Framework.Core;
    using Framework.Manager;

    public class FinancialTransactionsOperationCSVService : FinancialTransactionsOperationCSVService<CSVFileReq, CSVFileRes> 
    { }

    public class FinancialTransactionsOperationCSVService<T, R> : PayLinkOperationBase<T, R>
       where T : CSVFileReq, new()
       where R : CSVFileRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // If the setting is missing or not numeric, TryParse gives 0 days and no error is
            // raised.
            int.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MomoPayTransferAfterDeliveryDays, requestParameter.BankId), out int daysAfterDelivery);

            // Scaling factor of 10 raised to the precision, for example 100 for 2.
            int rounder = (int)Math.Pow(10, EnvironmentSettings.AmountRoundingPrecision);
            List<OrderTransactionsDTO> orderTransactions = FinancialTransactionsOperationDbHelper.ExportToCSV(new Common.DbPropertyLayer.FinancialTransactions.Operation.ExportToCSV_Model
            {
                OrderId = requestParameter.OrderId,
                MerchantName = requestParameter.MerchantName,
                MerchantMobileNumber = requestParameter.MerchantMobileNumber,
                TransactionType = requestParameter.TransactionType,
                Platform = requestParameter.Platform,
                DateFrom = requestParameter.DateFrom,
                DateTo = requestParameter.DateTo,
                BankId = requestParameter.BankId
            }, daysAfterDelivery, rounder);

            // A null list leaves OrderTransactionsRes at its default.
            if (orderTransactions != null)
                responseParameter.OrderTransactionsRes = orderTransactions;

            responseParameter.Success = true;
        }
    }
}
