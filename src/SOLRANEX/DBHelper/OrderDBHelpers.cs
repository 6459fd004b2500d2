/*
 * Looks up QR order lines, order documents and installment BIN rows by order or bank.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class QROrderDBHelper
    {
        public static List<QROrderDetails> GetQROrderByOrderId(string orderId)
        {
            // An order can have several detail rows, so this returns all of them, in no particular
            // order.
            return DataAccess.Query<QROrderDetails>("select * from \"QROrderDetails\" where \"OrderId\" = @orderId", new { orderId });
        }
    }

    public static class OrderDocumentDBHelper
    {
        public static OrderDocuments GetOrderDocuments(long orderId)
        {
            // Returns only the first matching documents row when an order has several.
            return DataAccess.QueryFirst<OrderDocuments>("select * from \"OrderDocuments\" where \"OrderId\" = @orderId", new { orderId });
        }
    }

    public static class InstallmentBinDBHelper
    {
        public static List<InstallmentBin> GetInstallmentBinByBankId(int bankId)
        {
            // Returns every installment BIN row of the bank, in no particular order.
            return DataAccess.Query<InstallmentBin>("select * from \"InstallmentBin\" where \"BankId\" = @bankId", new { bankId });
        }
    }
}
