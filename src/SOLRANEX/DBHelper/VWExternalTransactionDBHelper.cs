/*
 * Builds paged, sorted reads of the ExternalTransaction view for one merchant, with optional
 * filters. Each public method writes its own WHERE clause and argument object. Page then appends
 * the date range, picks the sort, and runs a page query and a count with the same clause and
 * arguments. Filter values that are null, zero or negative are bound as SQL null, and a null test
 * in the SQL turns that filter off.
 */
using Common.DbPropertyLayer;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace SOLRANEX.DBHelper
{
    /// <summary>Pages of the ExternalTransaction view (the transactions of invoice-cloud merchants).</summary>
    public static class VWExternalTransactionDBHelper
    {
        /// <summary>The merchant's transactions matching the identifiers and payment method given (0 or null: any).</summary>
        public static VWExternalTransaction GetVwTransactionsByWalletRefrenceNumber(string merchantId, long? walletRefNumber, long? invoiceId, long? orderId, byte paymentMethod,
            long? journalNo, DateTime? startDate, DateTime? endDate, int itemPerPage, int pageNumber, string sortOrder, string sortColumn)
        {
            // The ::bigint and ::text casts give a null argument a type for the null test.
            // Invoice, order and journal numbers are compared as text.
            return Page("\"MerchantId\" = @merchantId and (@walletRefNumber::bigint is null or \"WalletRefNumber\" = @walletRefNumber)"
                + " and (@invoiceId::text is null or \"InvoiceId\" = @invoiceId) and (@orderId::text is null or \"OrderId\" = @orderId)"
                + " and (@paymentMethod = 0 or \"PaymentMethod\" = @paymentMethod) and (@journalNo::text is null or \"JournalNo\" = @journalNo)",
                new { merchantId, walletRefNumber = Positive(walletRefNumber), invoiceId = Positive(invoiceId)?.ToString(), orderId = Positive(orderId)?.ToString(),
                    paymentMethod = (int)paymentMethod, journalNo = Positive(journalNo)?.ToString(), startDate, endDate, offset = Offset(itemPerPage, pageNumber), itemPerPage },
                sortOrder, sortColumn);
        }

        /// <summary>
        /// The transactions of the merchant (MerchantLevel 0), of its sub-merchants (1) or of both (2), with the invoice status given (null: any).
        /// </summary>
        public static VWExternalTransaction GetVwTransactions(string merchantId, byte merchantLevel, int? invoiceStatus, DateTime? startDate, DateTime? endDate,
            int itemPerPage, int pageNumber, string sortOrder, string sortColumn)
        {
            // merchantLevel 0 passes only the first test, 1 only the second, and 2 both. The
            // subquery finds the parent's MerchantRefId by comparing MerchantId as text; if no
            // merchant matches, the second test matches nothing.
            return Page("(@merchantLevel <> 1 and \"MerchantId\" = @merchantId or @merchantLevel <> 0 and \"MerchantParentId\" = "
                + "(select \"MerchantRefId\" from \"Merchant\" where \"MerchantId\"::text = @merchantId)) and (@invoiceStatus::int is null or \"InvoiceStatus\" = @invoiceStatus)",
                new { merchantId, merchantLevel = (int)merchantLevel, invoiceStatus, startDate, endDate, offset = Offset(itemPerPage, pageNumber), itemPerPage },
                sortOrder, sortColumn);
        }

        /// <summary>
        /// The page and the count share where and args, so TotalCount counts every match, not just
        /// the page.
        /// </summary>
        private static VWExternalTransaction Page(string where, object args, string sortOrder, string sortColumn)
        {
            where += " and (@startDate::timestamp is null or \"Date\" >= @startDate) and (@endDate::timestamp is null or \"Date\" <= @endDate)";
            // Anything other than desc, in any case and with any surrounding spaces, sorts
            // ascending; null does too.
            string direction = "desc".Equals(sortOrder?.Trim(), StringComparison.OrdinalIgnoreCase) ? " desc" : " asc";
            // Only the names of MerchantLevelColumn are taken, as column names; None sorts by the transaction.
            var columns = (sortColumn ?? string.Empty).Split(',')
                .Select(c => Enum.TryParse(c.Trim(), out Helper.MerchantLevelColumn column) && column != Helper.MerchantLevelColumn.None ? "\"" + column + "\"" + direction : null)
                .Where(c => c != null).DefaultIfEmpty("\"WalletRefNumber\"" + direction);
            // Each listed name gets the same direction, in the order given. Unknown names and None
            // are dropped, and when none is left the order falls back to WalletRefNumber.
            return new VWExternalTransaction
            {
                ExternalTransaction = DataAccess.Query<ExternalTransaction>("select * from \"ExternalTransaction\" where " + where
                    + " order by " + string.Join(", ", columns) + " offset @offset limit @itemPerPage", args),
                TotalCount = Convert.ToInt32(DataAccess.Scalar("select count(*) from \"ExternalTransaction\" where " + where, args))
            };
        }

        private static long? Positive(long? value)
        {
            // Zero and negative values become null, which switches the matching filter off.
            return value > 0 ? value : null;
        }

        private static int Offset(int itemPerPage, int pageNumber)
        {
            // Page 1 or below gives 0, and a negative size counts as 0: page 3 of 20 gives offset
            // 40.
            return Math.Max(pageNumber - 1, 0) * Math.Max(itemPerPage, 0);
        }
    }
}
