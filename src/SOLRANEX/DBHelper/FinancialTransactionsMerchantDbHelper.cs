/*
 * Builds the merchant-facing financial report from the Transaction, Legs and lookup tables. Totals
 * are summed in stored minor units. Report rows reuse the shared OrderTransactionsSelect, with the
 * merchant's own filter appended, both for a paged view with a total count and for a full export.
 * Each optional filter is skipped when its parameter is null.
 */
using Common.DbPropertyLayer;
using Common.DbPropertyLayer.FinancialTransactions.Merchant;
using System;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    /// <summary>A merchant's financial report: totals and its order transactions (stored amounts are in minor units).</summary>
    public static class FinancialTransactionsMerchantDbHelper
    {
        /// <summary>The rows of the order-transaction reports, amounts divided by @rounder; "l" is the transaction's settlement legs.</summary>
        internal const string OrderTransactionsSelect = "select t.\"ID\" as \"TransactionId\", t.\"OrderId\", t.\"Date\", m.\"MerchantName\","
            + " m.\"CreditorAccountNumber\" as \"MerchantMobileNumber\", t.\"TxnTypeId\" as \"TransactionType\", tt.\"Name\" as \"TransactionTypeName\","
            + " t.\"Platform\", t.\"ResponseCode\" as \"Status\", trim_scale(t.\"Amount\" / @rounder) as \"Amount\", c.\"Code\" as \"Currency\","
            + " l.\"SettlementDate\" is not null as \"IsSettled\", t.\"Date\"::date + @days::int as \"SettlementDate\""
            + " from \"Transaction\" t join \"Merchant\" m on m.\"MerchantRefId\" = t.\"MerchantRefId\""
            + " join \"TransactionTypes\" tt on tt.\"TransactionTypeId\" = t.\"TxnTypeId\" left join \"Currency\" c on c.\"Id\" = t.\"CurrencyId\""
            + " left join \"Legs\" l on l.\"TransactionId\" = t.\"ID\" where (@DateFrom::timestamp is null or t.\"Date\" >= @DateFrom)"
            + " and (@DateTo::timestamp is null or t.\"Date\" <= @DateTo) and (@OrderId::text is null or t.\"OrderId\" = @OrderId)"
            + " and (@TransactionType::int is null or t.\"TxnTypeId\" = @TransactionType) and (@Platform::int is null or t.\"Platform\" = @Platform)";

        /// <summary>
        /// Appended straight after the shared select's where clause, so it must begin with "and".
        /// The ::int cast lets a null status parameter be typed, so a null status disables that
        /// test.
        /// </summary>
        private const string MerchantFilter = " and t.\"MerchantRefId\" = @MerchantRefId and (@TransactionStatus::int is null or t.\"ResponseCode\" = @TransactionStatus)";

        /// <summary>Sales (not authorisations) and customer refunds approved, merchant settlements paid, refunds still pending, and what is left to pay.</summary>
        public static CalculateTotals GetCalculateTotals(CalculateTotals_Model model)
        {
            // Amounts stay in minor units because no @rounder is applied. AvailableBalance is
            // computed in the outer select from the inner sums, for example 10000 sales − 2000
            // refunds − 5000 transferred = 3000. PendingMerchantRefunds counts refunds whose
            // ResponseCode is still null and does not reduce the balance.
            return DataAccess.QueryFirst<CalculateTotals>("select s.*, s.\"TotalSales\" - s.\"TotalCustomerRefund\" - s.\"TotalTransfer\" as \"AvailableBalance\" from (select"
                + " coalesce(sum(t.\"Amount\") filter (where not tt.\"IsRefund\" and t.\"ResponseCode\" = 0 and" + TransactionDBHelper.NotAuthorisation + "), 0) as \"TotalSales\","
                + " coalesce(sum(t.\"Amount\") filter (where tt.\"IsRefund\" and t.\"ResponseCode\" = 0), 0) as \"TotalCustomerRefund\","
                + " coalesce(sum(t.\"Amount\") filter (where tt.\"IsRefund\" and t.\"ResponseCode\" is null), 0) as \"PendingMerchantRefunds\","
                + " coalesce(sum(l.\"MerchantSettlement\") filter (where l.\"SettlementDate\" is not null), 0) as \"TotalTransfer\""
                + " from \"Transaction\" t join \"TransactionTypes\" tt on tt.\"TransactionTypeId\" = t.\"TxnTypeId\" left join \"Legs\" l on l.\"TransactionId\" = t.\"ID\""
                + " where t.\"MerchantRefId\" = @MerchantRefId and (@DateFrom::timestamp is null or t.\"Date\" >= @DateFrom)"
                + " and (@DateTo::timestamp is null or t.\"Date\" <= @DateTo) and (@Platform::int is null or t.\"Platform\" = @Platform)) s",
                new { model.MerchantRefId, model.DateFrom, model.DateTo, model.Platform });
        }

        /// <summary>A page (from 1) of the merchant's order transactions, newest first.</summary>
        public static PaginatedResult<OrderTransactionsDTO> GetOrderTransactions(CalculateTotals_Model model, int rounder)
        {
            // One args object serves both the page query and the count query. Page numbers start
            // at 1, so page 3 with size 20 gives offset 40. The rounder is sent as decimal so the
            // SQL division is not integer division. A null days makes SettlementDate null in every
            // row, because date + null is null.
            var args = new { model.MerchantRefId, model.DateFrom, model.DateTo, model.OrderId, model.TransactionType, model.Platform, model.TransactionStatus,
                rounder = (decimal)rounder, days = (int?)null, offset = (model.PageNumber - 1) * model.PageSize, model.PageSize };
            // TotalCount wraps the same filtered select, without ordering or paging, in count(*),
            // so it agrees with the filters used for Items.
            return new PaginatedResult<OrderTransactionsDTO>
            {
                Items = DataAccess.Query<OrderTransactionsDTO>(OrderTransactionsSelect + MerchantFilter + " order by t.\"Date\" desc, t.\"ID\" desc offset @offset limit @PageSize", args),
                TotalCount = Convert.ToInt32(DataAccess.Scalar("select count(*) from (" + OrderTransactionsSelect + MerchantFilter + ") q", args)),
                PageNumber = model.PageNumber,
                PageSize = model.PageSize
            };
        }

        /// <summary>All the merchant's order transactions matching the filters, newest first.</summary>
        public static List<OrderTransactionsDTO> ExportToCSV(ExportToCSV_Model model, int rounder)
        {
            // There is no offset or limit, so every matching row is returned. Rows are ordered by
            // ID after Date so that equal timestamps keep a stable order.
            return DataAccess.Query<OrderTransactionsDTO>(OrderTransactionsSelect + MerchantFilter + " order by t.\"Date\" desc, t.\"ID\" desc",
                new { model.MerchantRefId, model.DateFrom, model.DateTo, model.OrderId, model.TransactionType, model.Platform, model.TransactionStatus, rounder = (decimal)rounder, days = (int?)null });
        }
    }
}
