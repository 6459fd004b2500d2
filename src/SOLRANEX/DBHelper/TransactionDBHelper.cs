/*
 * Reads and writes payment transactions and builds the merchant's transaction search and chart
 * figures in SQL. Lookups join merchant and terminal ids onto a transaction. Refund bookkeeping
 * works through three columns: TotalAmountRefunded, which is saved by SaveTransaction; the
 * reserved RefundShadowAmount, which is adjusted by HoldRefundShadowAmount; and the sum of
 * approved refund rows. The search and chart queries share one filter and one net-amount rule. A
 * refund counts as negative, an authorisation counts as zero, and only approved rows are counted.
 * Channel numbers from SQL are turned into TransactionChannel names after the query.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.TransactionMessages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SOLRANEX.DBHelper
{
    public static class TransactionDBHelper
    {
        /// <summary>
        /// Inner joins mean a transaction is found only when its merchant and terminal rows exist;
        /// the trailing space lets a where clause be appended directly.
        /// </summary>
        private const string SelectTransaction = "select x.*, m.\"MerchantId\", t.\"TerminalId\" from \"Transaction\" x join \"Merchant\" m on m.\"MerchantRefId\" = x.\"MerchantRefId\""
            + " join \"Terminal\" t on t.\"NodeId\" = x.\"TerminalNodeId\" ";

        public static Transaction GetTransaction(long id)
        {
            // Matches the primary key, and adds MerchantId and TerminalId from the joins.
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"ID\" = @id", new { id });
        }

        public static Transaction GetTransactionByExternalReceiptNumber(string externalReceiptNo)
        {
            // With several matches this returns the oldest by ID, whereas
            // GetTransactionByExternalReceiptNo returns the newest.
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"ExternalReceiptNo\" = @externalReceiptNo order by x.\"ID\"", new { externalReceiptNo });
        }

        /// <summary>The transaction with this retrieval reference number (its digits, without leading zeros).</summary>
        public static Transaction GetTransactionByRRN(string rrn)
        {
            // The comparison is on the RRN's text form, so the string must be in that same form to
            // match.
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"RRN\"::text = @rrn order by x.\"ID\"", new { rrn });
        }

        /// <summary>The sum, in minor units, of the approved refunds made of the transaction.</summary>
        public static decimal GetTotalAmountRefundForTransaction(long id)
        {
            // Counts every approved row whose OriginalTxnId points at the transaction, with 0 when
            // there are none.
            return (decimal)DataAccess.Scalar("select coalesce(sum(\"Amount\"), 0) from \"Transaction\" where \"OriginalTxnId\" = @id and \"ResponseCode\" = 0", new { id });
        }

        /// <summary>Inserts a new transaction and returns its ID; for a stored one (ID set) it saves its refund state.</summary>
        public static long SaveTransaction(Transaction transaction)
        {
            // An update touches only the two refund columns; every other field of a stored
            // transaction is left as first inserted.
            if (transaction.ID > 0)
            {
                DataAccess.Execute("update \"Transaction\" set \"IsRefunded\" = @IsRefunded, \"TotalAmountRefunded\" = @TotalAmountRefunded where \"ID\" = @ID", transaction);
                return transaction.ID;
            }
            // The new ID is returned and not written into transaction.ID, so a later save of the
            // same object inserts again unless the caller sets it.
            return (long)DataAccess.Scalar("insert into \"Transaction\" (\"MessageId\", \"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\","
                + " \"TransactionMethodId\", \"Amount\", \"CurrencyId\", \"ResponseCode\", \"Mobile\", \"Email\", \"ExtraInformation\", \"InvoiceNumber\","
                + " \"BillerId\", \"OrderId\", \"ExternalReceiptNo\", \"MerchantReference\", \"Date\", \"CardNo\", \"CardHolderName\", \"HostRefId\", \"RRN\","
                + " \"AuthCode\", \"OriginalTxnId\", \"AggregatorId\", \"TahweelSchemeName\", \"MerchantBranchId\") values (@MessageId, @MerchantRefId, @TerminalNodeId,"
                + " @TxnTypeId, @TransactionMethodId, @Amount, @CurrencyId, @ResponseCode, @Mobile, @Email, @ExtraInformation, @InvoiceNumber,"
                + " @BillerId, @OrderId, @ExternalReceiptNo, @MerchantReference, @Date, @CardNo, @CardHolderName, @HostRefId, @RRN,"
                + " @AuthCode, @OriginalTxnId, @AggregatorId, @TahweelSchemeName, @MerchantBranchId) returning \"ID\"", transaction);
        }

        /// <summary>Approves a MoMo Pay master transaction not answered yet, with its sub-merchants' shares.</summary>
        public static void ApproveMasterTransaction(long id)
        {
            // Only rows still without a response code change, so calling this again, or on a
            // master already declined, changes nothing.
            DataAccess.Execute("update \"Transaction\" set \"ResponseCode\" = @approved where \"ResponseCode\" is null and (\"ID\" = @id or \"ID\" in"
                + " (select \"TransactionId\" from \"MomoPaySettelmentAfterDelivery\" where \"MasterTransactionId\" = @id))",
                new { id, approved = ResponseCode.SUCCESSFUL_TRANSACTION });
        }

        /// <summary>Adds the amount (minor units; negative to release) to the refunds under way of the transaction, while they and
        /// the refunds made stay within its amount, tip and fee; false when they would not.</summary>
        public static bool HoldRefundShadowAmount(long id, decimal amount)
        {
            // A negative amount always applies. For example, with Amount 10000, TipAmount 500,
            // FeeAmount null, 3000 refunded and 2000 held: adding 5000 gives 10000, which is
            // within 10500, so the method returns true. Adding 6000 gives 11000, which is over the
            // limit, so it returns false. An unknown id also gives false.
            return DataAccess.Execute("update \"Transaction\" set \"RefundShadowAmount\" = \"RefundShadowAmount\" + @amount where \"ID\" = @id and (@amount < 0"
                + " or \"TotalAmountRefunded\" + \"RefundShadowAmount\" + @amount <= \"Amount\" + coalesce(\"TipAmount\", 0) + coalesce(\"FeeAmount\", 0))",
                new { id, amount }) == 1;
        }

        /// <summary>The latest transaction with this external receipt number, of the merchant when one is given.</summary>
        public static Transaction GetTransactionByExternalReceiptNo(string externalReceiptNo, int? merchantRefId)
        {
            return DataAccess.QueryFirst<Transaction>("select * from \"Transaction\" where \"ExternalReceiptNo\" = @externalReceiptNo"
                + " and (@merchantRefId::int is null or \"MerchantRefId\" = @merchantRefId) order by \"ID\" desc limit 1", new { externalReceiptNo, merchantRefId });
        }

        // The approved transactions of a merchant (and terminal, consumer mobile, network reference, period) whose message
        // type is listed, unless all types are asked for; refunds count negative, authorisations nothing.
        private const string ChartFilter = " from \"Transaction\" t join \"TransactionTypes\" tt on tt.\"TransactionTypeId\" = t.\"TxnTypeId\""
            + " join \"Terminal\" te on te.\"NodeId\" = t.\"TerminalNodeId\" where t.\"MerchantRefId\" = @merchantRefId and t.\"ResponseCode\" = 0"
            + " and (@terminalId::numeric is null or te.\"TerminalId\" = @terminalId) and (@dateFrom::timestamp is null or t.\"Date\" >= @dateFrom)"
            + " and (@dateTo::timestamp is null or t.\"Date\" <= @dateTo) and (@all or t.\"MessageTypeId\" = any(@types))"
            + " and (@consumerMobile::text is null or t.\"Mobile\" = @consumerMobile) and (@networkRef::text is null or t.\"ExternalReceiptNo\" = @networkRef)";
        /// <summary>A condition on the transaction "t": it is no authorisation, whose amount is only held until its capture.</summary>
        internal static readonly string NotAuthorisation = " t.\"TxnTypeId\" <> " + (int)CardTransactionType.Authorization;
        /// <summary>
        /// For example, an approved sale of 100, a refund of 30 and an authorisation of 50 add up
        /// to 70.
        /// </summary>
        private static readonly string NetAmount = "case when tt.\"IsRefund\" then -t.\"Amount\" when" + NotAuthorisation + " then t.\"Amount\" else 0 end";

        /// <summary>
        /// A page of the merchant's transactions (all matching rows counted and totalled net of refunds, with tips and fees),
        /// each with how much was refunded of it, and a refund with its reason, source and the user who made it.
        /// </summary>
        public static List<SearchTransactionByDate> SearchTransactionsByDate(SearchTransactionByDateReq req)
        {
            // SortCol 0, 1 and 2 choose Date, Amount and ID; any other value falls back to Date.
            // Only these fixed column names reach the SQL text.
            string sortColumn = new[] { "\"Date\"", "\"Amount\"", "\"ID\"" }[req.SortCol >= 0 && req.SortCol < 3 ? req.SortCol : 0];
            // Any SortDir other than "asc", in any case, sorts descending.
            string sortDir = "asc".Equals(req.SortDir, StringComparison.OrdinalIgnoreCase) ? "asc" : "desc";
            // The window sums run over every row that passes the where clause before offset and
            // limit. This makes the counts and totals those of the whole result, repeated on each
            // row of the page. The lateral subquery adds up the approved refunds pointing at each
            // row.
            return DataAccess.Query<SearchTransactionByDate>("select count(*) over () as \"TotalCount\","
                + " coalesce(sum(case when t.\"ResponseCode\" = 0 and" + NotAuthorisation + " then (case when tt.\"IsRefund\" then -1 else 1 end) * (t.\"Amount\" + t.\"FeeAmount\" + t.\"TipAmount\") end) over (), 0) as \"TotalAmount\","
                + " coalesce(sum(case when t.\"ResponseCode\" = 0 then t.\"FeeAmount\" + t.\"TipAmount\" end) over (), 0) as \"TotalFeesAmount\","
                + " t.\"ID\", t.\"Date\", t.\"Amount\", t.\"FeeAmount\", t.\"TipAmount\", t.\"TxnTypeId\", t.\"ResponseCode\", tt.\"IsRefund\","
                + " t.\"IsRefunded\", r.\"Refunded\" as \"TotalAmountRefunded\", d.\"RefundReason\", d.\"RefundSource\", u.\"UserName\" as \"RefundUserCreatorName\","
                + " t.\"HostRefId\", t.\"CurrencyId\", c.\"Code\" as \"Currency\", t.\"CardHolderName\", t.\"AuthCode\", t.\"MerchantReference\" as \"URN\","
                + " te.\"TerminalId\"::text as \"TerminalId\", t.\"OriginalTxnId\", t.\"TransactionMethodId\", t.\"CardNo\","
                + " t.\"RRN\"::bigint as \"RRN\", t.\"STAN\", t.\"ExternalReceiptNo\", t.\"Mobile\", t.\"IsCaptured\""
                + " from \"Transaction\" t join \"TransactionTypes\" tt on tt.\"TransactionTypeId\" = t.\"TxnTypeId\""
                + " join \"Terminal\" te on te.\"NodeId\" = t.\"TerminalNodeId\" left join \"Currency\" c on c.\"Id\" = t.\"CurrencyId\""
                + " left join \"RefundTransactionDetails\" d on d.\"OriginalTxnId\" = t.\"ID\" left join \"UserProfile\" u on u.\"UserId\" = d.\"RefundUserCreatorId\""
                + " cross join lateral (select coalesce(sum(x.\"Amount\" + x.\"FeeAmount\" + x.\"TipAmount\"), 0) as \"Refunded\" from \"Transaction\" x"
                + " join \"TransactionTypes\" xt on xt.\"TransactionTypeId\" = x.\"TxnTypeId\" where x.\"OriginalTxnId\" = t.\"ID\" and xt.\"IsRefund\" and x.\"ResponseCode\" = 0) r"
                + " where t.\"MerchantRefId\" = @MerchantRefID and (@startDate::timestamp is null or t.\"Date\" >= @startDate)"
                + " and (@endDate::timestamp is null or t.\"Date\" <= @endDate) and (@ExternalReceiptNumber::text is null or t.\"ExternalReceiptNo\" = @ExternalReceiptNumber)"
                + " and (@TransId::bigint is null or t.\"ID\" = @TransId) and (@TerminalID::numeric is null or te.\"TerminalId\" = @TerminalID)"
                + " and (@Mobile::text is null or t.\"Mobile\" = @Mobile) and (@URN::text is null or t.\"MerchantReference\" = @URN)"
                + " and (@AllTypes or t.\"MessageTypeId\" = any(@types))"
                + " order by t." + sortColumn + " " + sortDir + ", t.\"ID\" " + sortDir + " offset @DisplayStart limit @limit",
                new { req.MerchantRefID, req.startDate, req.endDate, req.ExternalReceiptNumber, req.TransId, req.TerminalID, req.Mobile, req.URN, req.AllTypes,
                    types = TypeIds(req.dtTypesIDs), DisplayStart = Math.Max(req.DisplayStart, 0), limit = req.DisplayLength > 0 ? (int?)req.DisplayLength : null });
        }

        /// <summary>Count, net amount, tips and fees of the merchant's approved transactions per channel.</summary>
        public static List<TransactionSelectByMerchantRef> GetTransactionByMerchantRefIdAndNodeId_NEW(DataTable types, bool all, int merchantRefId, decimal? terminalId,
            DateTime? dateFrom, DateTime? dateTo, int? merchantNode, string consumerMobile, string networkRef)
        {
            // The count includes approved authorisations, while the amount leaves them out.
            // merchantNode takes no part in the query.
            var rows = DataAccess.Query<TransactionSelectByMerchantRef>("select tt.\"TransactionChannel\"::text as \"GroupName\", count(*)::int as \"TotalCount\","
                + " sum(" + NetAmount + ") as \"TotalAmount\", sum(t.\"TipAmount\") as \"TotalTipsAmount\", sum(t.\"FeeAmount\") as \"TotalFeesAmount\""
                + ChartFilter + " group by tt.\"TransactionChannel\"",
                new { merchantRefId, terminalId, dateFrom, dateTo, all, types = TypeIds(types), consumerMobile, networkRef });
            // The channel comes out of SQL as text and is replaced by its enum name.
            rows.ForEach(r => r.GroupName = ChannelName(r.GroupName));
            return rows;
        }

        /// <summary>The net amount of the merchant's approved transactions per channel and day, by day.</summary>
        public static List<TransactionSelectByMerchantRefDate> GetTransactionSelectByMerchantRefIdAndTerminalId_NEWDate(DataTable types, bool all, int merchantRefId,
            decimal? terminalId, DateTime? dateFrom, DateTime? dateTo, int? merchantNode, string consumerMobile)
        {
            // The network reference filter is always off here; rows are ordered by day and then by
            // channel.
            var rows = DataAccess.Query<TransactionSelectByMerchantRefDate>("select tt.\"TransactionChannel\"::text as \"GroupName\", t.\"Date\"::date as \"TDate\","
                + " sum(" + NetAmount + ") as \"TotalAmount\"" + ChartFilter + " group by 1, 2 order by 2, 1",
                new { merchantRefId, terminalId, dateFrom, dateTo, all, types = TypeIds(types), consumerMobile, networkRef = (string)null });
            rows.ForEach(r => r.GroupName = ChannelName(r.GroupName));
            return rows;
        }

        /// <summary>
        /// The net amount of the merchant's approved transactions between the dates, grouped by hour (DurationType Day),
        /// day of the month (Week), week of the month (Month, days 1-7 week 1) or not at all (Custome).
        /// </summary>
        public static List<TransactionChartByDurationType> GetTransactionChartByDurationType(int merchantRefId, int durationType, decimal? terminalId, DateTime? dateFrom, DateTime? dateTo)
        {
            // Month groups are computed as (day - 1) / 7 + 1 with integer division; for example,
            // day 15 falls in week 3 and day 29 in week 5. Any other duration puts everything in
            // the single group "1".
            string group = durationType == (int)DurationType.Day ? "extract(hour from t.\"Date\")"
                : durationType == (int)DurationType.Week ? "extract(day from t.\"Date\")"
                : durationType == (int)DurationType.Month ? "(extract(day from t.\"Date\")::int - 1) / 7 + 1" : "1";
            // all is true, so the message-type filter never applies, and the empty types array
            // only gives the parameter a value.
            return DataAccess.Query<TransactionChartByDurationType>("select (" + group + ")::int::text as \"GroupName\", sum(" + NetAmount + ") as \"TotalAmount\""
                + ChartFilter + " group by 1", new { merchantRefId, terminalId, dateFrom, dateTo, all = true, types = new int[0], consumerMobile = (string)null, networkRef = (string)null });
        }

        private static int[] TypeIds(DataTable types)
        {
            // Only the first column of each row is read and converted to int; a null table gives
            // an empty list.
            return types == null ? new int[0] : types.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
        }

        private static string ChannelName(string channel)
        {
            // The text must parse as an integer; a number with no matching enum member comes back
            // as its digits.
            return ((TransactionChannel)int.Parse(channel)).ToString();
        }
    }
    public static class RefundTransactionDetailsDBHelper
    {
        public static void SaveRefundTransactionDetails(RefundTransactionDetails details)
        {
            // Writes one row per call, keyed to the original transaction; the search query reads
            // reason, source and creator from it.
            DataAccess.Execute("insert into \"RefundTransactionDetails\" (\"OriginalTxnId\", \"RefundReason\", \"RefundSource\", \"RefundUserCreatorId\")"
                + " values (@OriginalTxnId, @RefundReason, @RefundSource, @RefundUserCreatorId)", details);
        }
    }

    public static class TransactionsTokenDBHelper
    {
        public static TransactionsToken GetTransactionsToken(long transactionId)
        {
            // Returns the first token row of the transaction.
            return DataAccess.QueryFirst<TransactionsToken>("select * from \"TransactionsToken\" where \"TransactionId\" = @transactionId", new { transactionId });
        }
    }

    public static class NPSTransactionDetailsDBHelper
    {
        public static NPSTransactionDetails GetNPSTransactionDetailsTransactionId(long transactionId)
        {
            // Returns the first NPS details row of the transaction.
            return DataAccess.QueryFirst<NPSTransactionDetails>("select * from \"NPSTransactionDetails\" where \"TransactionId\" = @transactionId", new { transactionId });
        }
    }

    public static class HostsDBHelper
    {
        public static Host GetHost(int hostRefId)
        {
            // HostRefId is renamed to HostId to match the Host property, and only the message
            // format is read besides it.
            return DataAccess.QueryFirst<Host>("select \"HostRefId\" as \"HostId\", \"MessageFormat\" from \"Host\" where \"HostRefId\" = @hostRefId", new { hostRefId });
        }
    }
}
