using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class QROrderDBHelper
    {
        public static List<QROrderDetails> GetQROrderByOrderId(string orderId)
        {
            return DataAccess.Query<QROrderDetails>("select * from \"QROrderDetails\" where \"OrderId\" = @orderId", new { orderId });
        }
    }

    public static class OrderDocumentDBHelper
    {
        public static OrderDocuments GetOrderDocuments(long orderId)
        {
            return DataAccess.QueryFirst<OrderDocuments>("select * from \"OrderDocuments\" where \"OrderId\" = @orderId", new { orderId });
        }
    }

    public static class InstallmentBinDBHelper
    {
        public static List<InstallmentBin> GetInstallmentBinByBankId(int bankId)
        {
            return DataAccess.Query<InstallmentBin>("select * from \"InstallmentBin\" where \"BankId\" = @bankId", new { bankId });
        }
    }

    public static class TransactionDBHelper
    {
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
