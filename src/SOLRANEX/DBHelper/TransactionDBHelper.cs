using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class TransactionDBHelper
    {
        private const string SelectTransaction = "select x.*, m.\"MerchantId\", t.\"TerminalId\" from \"Transaction\" x join \"Merchant\" m on m.\"MerchantRefId\" = x.\"MerchantRefId\""
            + " join \"Terminal\" t on t.\"NodeId\" = x.\"TerminalNodeId\" ";

        public static Transaction GetTransaction(long id)
        {
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"ID\" = @id", new { id });
        }

        public static Transaction GetTransactionByExternalReceiptNumber(string externalReceiptNo)
        {
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"ExternalReceiptNo\" = @externalReceiptNo order by x.\"ID\"", new { externalReceiptNo });
        }

        /// <summary>The transaction with this retrieval reference number (its digits, without leading zeros).</summary>
        public static Transaction GetTransactionByRRN(string rrn)
        {
            return DataAccess.QueryFirst<Transaction>(SelectTransaction + "where x.\"RRN\"::text = @rrn order by x.\"ID\"", new { rrn });
        }

        /// <summary>The sum, in minor units, of the approved refunds made of the transaction.</summary>
        public static decimal GetTotalAmountRefundForTransaction(long id)
        {
            return (decimal)DataAccess.Scalar("select coalesce(sum(\"Amount\"), 0) from \"Transaction\" where \"OriginalTxnId\" = @id and \"ResponseCode\" = 0", new { id });
        }

        /// <summary>Inserts a new transaction and returns its ID; for a stored one (ID set) it saves its refund state.</summary>
        public static long SaveTransaction(Transaction transaction)
        {
            if (transaction.ID > 0)
            {
                DataAccess.Execute("update \"Transaction\" set \"IsRefunded\" = @IsRefunded, \"TotalAmountRefunded\" = @TotalAmountRefunded where \"ID\" = @ID", transaction);
                return transaction.ID;
            }
            return (long)DataAccess.Scalar("insert into \"Transaction\" (\"MessageId\", \"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\","
                + " \"TransactionMethodId\", \"Amount\", \"CurrencyId\", \"ResponseCode\", \"Mobile\", \"Email\", \"ExtraInformation\", \"InvoiceNumber\","
                + " \"BillerId\", \"OrderId\", \"ExternalReceiptNo\", \"MerchantReference\", \"Date\", \"CardNo\", \"CardHolderName\", \"HostRefId\", \"RRN\","
                + " \"AuthCode\", \"OriginalTxnId\", \"AggregatorId\", \"TahweelSchemeName\", \"MerchantBranchId\") values (@MessageId, @MerchantRefId, @TerminalNodeId,"
                + " @TxnTypeId, @TransactionMethodId, @Amount, @CurrencyId, @ResponseCode, @Mobile, @Email, @ExtraInformation, @InvoiceNumber,"
                + " @BillerId, @OrderId, @ExternalReceiptNo, @MerchantReference, @Date, @CardNo, @CardHolderName, @HostRefId, @RRN,"
                + " @AuthCode, @OriginalTxnId, @AggregatorId, @TahweelSchemeName, @MerchantBranchId) returning \"ID\"", transaction);
        }

        /// <summary>Adds the amount (minor units; negative to release) to the refunds under way of the transaction, while they and
        /// the refunds made stay within its amount, tip and fee; false when they would not.</summary>
        public static bool HoldRefundShadowAmount(long id, decimal amount)
        {
            return DataAccess.Execute("update \"Transaction\" set \"RefundShadowAmount\" = \"RefundShadowAmount\" + @amount where \"ID\" = @id and (@amount < 0"
                + " or \"TotalAmountRefunded\" + \"RefundShadowAmount\" + @amount <= \"Amount\" + coalesce(\"TipAmount\", 0) + coalesce(\"FeeAmount\", 0))",
                new { id, amount }) == 1;
        }
    }

    public static class RefundTransactionDetailsDBHelper
    {
        public static void SaveRefundTransactionDetails(RefundTransactionDetails details)
        {
            DataAccess.Execute("insert into \"RefundTransactionDetails\" (\"OriginalTxnId\", \"RefundReason\", \"RefundSource\", \"RefundUserCreatorId\")"
                + " values (@OriginalTxnId, @RefundReason, @RefundSource, @RefundUserCreatorId)", details);
        }
    }

    public static class TransactionsTokenDBHelper
    {
        public static TransactionsToken GetTransactionsToken(long transactionId)
        {
            return DataAccess.QueryFirst<TransactionsToken>("select * from \"TransactionsToken\" where \"TransactionId\" = @transactionId", new { transactionId });
        }
    }

    public static class NPSTransactionDetailsDBHelper
    {
        public static NPSTransactionDetails GetNPSTransactionDetailsTransactionId(long transactionId)
        {
            return DataAccess.QueryFirst<NPSTransactionDetails>("select * from \"NPSTransactionDetails\" where \"TransactionId\" = @transactionId", new { transactionId });
        }
    }

    public static class HostsDBHelper
    {
        public static Host GetHost(int hostRefId)
        {
            return DataAccess.QueryFirst<Host>("select \"HostRefId\" as \"HostId\", \"MessageFormat\" from \"Host\" where \"HostRefId\" = @hostRefId", new { hostRefId });
        }
    }
}
