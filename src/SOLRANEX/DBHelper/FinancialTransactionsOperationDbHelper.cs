/*
 * Builds the back-office financial report across merchants, optionally limited to one bank. It
 * also fetches one transaction's settlement legs and host message log. Order rows reuse the
 * merchant helper's OrderTransactionsSelect with a bank and merchant filter instead of a
 * single-merchant one. Here days is set, so each row carries a computed settlement date.
 */
using Common.DbPropertyLayer;
using Common.DbPropertyLayer.FinancialTransactions.Operation;
using Framework.Core;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    /// <summary>The back office's financial report over a bank's merchants (all banks when BankId is null), and a transaction's legs and host messages.</summary>
    public static partial class FinancialTransactionsOperationDbHelper
    {
        /// <summary>
        /// MerchantName matches any case-insensitive substring through ilike. The mobile number
        /// must equal CreditorAccountNumber exactly. Each test is skipped when its parameter is
        /// null.
        /// </summary>
        private const string BankFilter = " and (@BankId::int is null or m.\"BankId\" = @BankId) and (@MerchantName::text is null or m.\"MerchantName\" ilike '%' || @MerchantName || '%')"
            + " and (@MerchantMobileNumber::text is null or m.\"CreditorAccountNumber\" = @MerchantMobileNumber)";

        /// <summary>Sales (not authorisations) and customer refunds approved, merchant settlements paid, refunds of settled transactions, and what is left to pay.</summary>
        public static CalculateTotals GetCalculateTotals(CalculateTotals_Model model)
        {
            // The second Legs join (o) reaches the original transaction's legs through
            // OriginalTxnId. A refund counts in TotalReturnsAfterSettlement only when the original
            // was settled on or before the refund's date. That figure is reported but not
            // subtracted from AvailableBalance. Only the bank and date filters apply to these
            // totals.
            return DataAccess.QueryFirst<CalculateTotals>("select s.*, s.\"TotalSales\" - s.\"TotalCustomerRefund\" - s.\"TotalMerchantSettlement\" as \"AvailableBalance\" from (select"
                + " coalesce(sum(t.\"Amount\") filter (where not tt.\"IsRefund\" and t.\"ResponseCode\" = 0 and" + TransactionDBHelper.NotAuthorisation + "), 0) as \"TotalSales\","
                + " coalesce(sum(t.\"Amount\") filter (where tt.\"IsRefund\" and t.\"ResponseCode\" = 0), 0) as \"TotalCustomerRefund\","
                + " coalesce(sum(l.\"MerchantSettlement\") filter (where l.\"SettlementDate\" is not null), 0) as \"TotalMerchantSettlement\","
                + " coalesce(sum(t.\"Amount\") filter (where tt.\"IsRefund\" and t.\"ResponseCode\" = 0 and o.\"SettlementDate\" <= t.\"Date\"), 0) as \"TotalReturnsAfterSettlement\""
                + " from \"Transaction\" t join \"Merchant\" m on m.\"MerchantRefId\" = t.\"MerchantRefId\" join \"TransactionTypes\" tt on tt.\"TransactionTypeId\" = t.\"TxnTypeId\""
                + " left join \"Legs\" l on l.\"TransactionId\" = t.\"ID\" left join \"Legs\" o on o.\"TransactionId\" = t.\"OriginalTxnId\""
                + " where (@BankId::int is null or m.\"BankId\" = @BankId) and (@DateFrom::timestamp is null or t.\"Date\" >= @DateFrom)"
                + " and (@DateTo::timestamp is null or t.\"Date\" <= @DateTo)) s", new { model.BankId, model.DateFrom, model.DateTo });
        }

        /// <summary>A page (from 1) of the order transactions, newest first, each due to the merchant daysAfterDelivery days after it.</summary>
        public static PaginatedResult<OrderTransactionsDTO> GetOrderTransactions(CalculateTotals_Model model, int daysAfterDelivery, int rounder)
        {
            // days = daysAfterDelivery makes SettlementDate the transaction's calendar date plus
            // that many days; for example, with 7, a transaction on day D shows D + 7. Page
            // numbers start at 1 when computing offset.
            var args = new { model.BankId, model.DateFrom, model.DateTo, model.OrderId, model.MerchantName, model.MerchantMobileNumber, model.TransactionType, model.Platform,
                rounder = (decimal)rounder, days = daysAfterDelivery, offset = (model.PageNumber - 1) * model.PageSize, model.PageSize };
            // The page query and the count query share this text, so their filters cannot drift
            // apart.
            string sql = FinancialTransactionsMerchantDbHelper.OrderTransactionsSelect + BankFilter;
            return new PaginatedResult<OrderTransactionsDTO>
            {
                Items = DataAccess.Query<OrderTransactionsDTO>(sql + " order by t.\"Date\" desc, t.\"ID\" desc offset @offset limit @PageSize", args),
                TotalCount = Convert.ToInt32(DataAccess.Scalar("select count(*) from (" + sql + ") q", args)),
                PageNumber = model.PageNumber,
                PageSize = model.PageSize
            };
        }

        /// <summary>All the order transactions matching the filters, newest first.</summary>
        public static List<OrderTransactionsDTO> ExportToCSV(ExportToCSV_Model model, int daysAfterDelivery, int rounder)
        {
            // Unlike the paged report, all matching rows come back, in the same order.
            return DataAccess.Query<OrderTransactionsDTO>(FinancialTransactionsMerchantDbHelper.OrderTransactionsSelect + BankFilter + " order by t.\"Date\" desc, t.\"ID\" desc",
                new { model.BankId, model.DateFrom, model.DateTo, model.OrderId, model.MerchantName, model.MerchantMobileNumber, model.TransactionType, model.Platform,
                    rounder = (decimal)rounder, days = daysAfterDelivery });
        }

        /// <summary>The transaction's settlement legs in major units (stored in minor units), null when it has none.</summary>
        public static Legs GetLegs(long transactionId)
        {
            // The divisor is 10 to the power of AmountRoundingPrecision; with precision 2, a
            // stored 12345 becomes 123.45, and trim_scale drops trailing zeros. Total adds the
            // four stored legs before dividing.
            return DataAccess.QueryFirst<Legs>("select \"TransactionId\", trim_scale(\"LogisticPartnerSettlement\" / @rounder) as \"LogisticPartnerSettlement\","
                + " trim_scale(\"MerchantSettlement\" / @rounder) as \"MerchantSettlement\", trim_scale(\"LogisticFees\" / @rounder) as \"LogisticFees\","
                + " trim_scale(\"MarketplaceCommission\" / @rounder) as \"MarketplaceCommission\","
                + " trim_scale((\"LogisticPartnerSettlement\" + \"MerchantSettlement\" + \"LogisticFees\" + \"MarketplaceCommission\") / @rounder) as \"Total\""
                + " from \"Legs\" where \"TransactionId\" = @transactionId",
                new { transactionId, rounder = (decimal)Math.Pow(10, EnvironmentSettings.AmountRoundingPrecision) });
        }

        /// <summary>The requests the transaction sent to hosts and their responses, in order.</summary>
        public static List<RequestAndResponce> GetRequestAndResponce(long transactionId)
        {
            // Ordering by Id returns the entries in the order their rows were inserted.
            return DataAccess.Query<RequestAndResponce>("select * from \"RequestAndResponce\" where \"TransactionId\" = @transactionId order by \"Id\"",
                new { transactionId });
        }
    }
}
