using Common.DbPropertyLayer;

namespace SOLRANEX.DBHelper
{
    public static class TransactionDBHelper
    {
        public static Transaction GetTransaction(long id)
        {
            return DataAccess.QueryFirst<Transaction>("select * from \"Transaction\" where \"ID\" = @id", new { id });
        }

        /// <summary>Inserts the transaction and returns its ID.</summary>
        public static long SaveTransaction(Transaction transaction)
        {
            return (long)DataAccess.Scalar("insert into \"Transaction\" (\"MessageId\", \"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\","
                + " \"TransactionMethodId\", \"Amount\", \"CurrencyId\", \"ResponseCode\", \"Mobile\", \"Email\", \"ExtraInformation\", \"InvoiceNumber\","
                + " \"BillerId\", \"OrderId\", \"ExternalReceiptNo\", \"MerchantReference\", \"Date\") values (@MessageId, @MerchantRefId, @TerminalNodeId,"
                + " @TxnTypeId, @TransactionMethodId, @Amount, @CurrencyId, @ResponseCode, @Mobile, @Email, @ExtraInformation, @InvoiceNumber,"
                + " @BillerId, @OrderId, @ExternalReceiptNo, @MerchantReference, @Date) returning \"ID\"", transaction);
        }
    }
}
