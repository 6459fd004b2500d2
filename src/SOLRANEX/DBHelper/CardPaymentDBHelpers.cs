/*
 * Reads and writes the card-payment tables through DataAccess, where each call runs one statement
 * on its own connection. It covers storing a card transaction, finding and closing an approved
 * authorisation, choosing routes for a card IIN, looking up MiGS accounts and reserving against a
 * merchant's shadow-balance limit.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class CardTransactionDBHelper
    {
        /// <summary>
        /// The row's Date comes from the database clock through now(), not from txn. The generated
        /// ID is returned by the insert itself, so no second query is needed.
        /// </summary>
        public static long SaveTransaction(Transaction txn)
        {
            return (long)DataAccess.Scalar("insert into \"Transaction\" (\"MerchantRefId\", \"TerminalNodeId\", \"TxnTypeId\", \"TransactionMethodId\", \"MessageTypeId\","
                + " \"Amount\", \"CurrencyId\", \"ResponseCode\", \"CardNo\", \"CardHolderName\", \"HostRefId\", \"RRN\", \"STAN\", \"AuthCode\", \"ExternalReceiptNo\","
                + " \"MerchantReference\", \"OriginalTxnId\", \"Date\") values (@MerchantRefId, @TerminalNodeId, @TxnTypeId, @TransactionMethodId, @MessageTypeId,"
                + " @Amount, @CurrencyId, @ResponseCode, @CardNo, @CardHolderName, @HostRefId, @RRN, @STAN, @AuthCode, @ExternalReceiptNo, @MerchantReference,"
                + " @OriginalTxnId, now()) returning \"ID\"", new { txn.MerchantRefId, txn.TerminalNodeId, txn.TxnTypeId, txn.TransactionMethodId, txn.MessageTypeId,
                txn.Amount, txn.CurrencyId, txn.ResponseCode, txn.CardNo, txn.CardHolderName, txn.HostRefId, txn.RRN, txn.STAN, txn.AuthCode, txn.ExternalReceiptNo,
                txn.MerchantReference, txn.OriginalTxnId });
        }

        /// <summary>An approved authorisation taken on the terminal.</summary>
        public static Transaction GetAuthTransaction(long id, decimal terminalId)
        {
            // The join on NodeId means the id matches only when the transaction was taken on the
            // terminal with this TerminalId. A ResponseCode of 0 keeps only approved rows. Null is
            // returned when nothing matches.
            return DataAccess.QueryFirst<Transaction>("select x.* from \"Transaction\" x join \"Terminal\" t on t.\"NodeId\" = x.\"TerminalNodeId\""
                + " where x.\"ID\" = @id and t.\"TerminalId\" = @terminalId and x.\"TxnTypeId\" = @type and x.\"ResponseCode\" = 0",
                new { id, terminalId, type = (int)Common.Constants.CardTransactionType.Authorization });
        }

        public static void CloseAuthTransaction(long id, bool captured)
        {
            // The two flags are always written as opposites: captured true gives IsCaptured true
            // and IsVoided false, and false gives the reverse.
            DataAccess.Execute("update \"Transaction\" set \"IsCaptured\" = @captured, \"IsVoided\" = not @captured where \"ID\" = @id", new { id, captured });
        }
    }

    public static class TransactionRouteDBHelper
    {
        /// <summary>The routes of the IIN for the bank, the merchant's own first.</summary>
        public static List<TransactionRoute> GetTransactionRoutes(string iin, int? bankId, int merchantRefId)
        {
            // Both merchant-specific and shared rows (MerchantRefId null) are returned, and "nulls
            // last" puts the merchant's own routes first. With bankId null, "BankId" = null is
            // never true in SQL, so the list comes back empty.
            return DataAccess.Query<TransactionRoute>("select * from \"TransactionRoute\" where \"IIN\" = @iin and \"BankId\" = @bankId"
                + " and (\"MerchantRefId\" = @merchantRefId or \"MerchantRefId\" is null) order by \"MerchantRefId\" nulls last", new { iin, bankId, merchantRefId });
        }
    }

    public static class MiGSAccountDBHelper
    {
        public static List<MiGSAccountVM> GetMiGSAccountByMerchantRefId(int merchantRefId, int bankId)
        {
            // Deleted accounts are left out, and rows come in Id order.
            return DataAccess.Query<MiGSAccountVM>("select * from \"MiGSAccount\" where \"MerchantRefId\" = @merchantRefId and \"BankId\" = @bankId and not \"IsDeleted\" order by \"Id\"",
                new { merchantRefId, bankId });
        }

        public static MiGSAccountVM GetMiGSAccountByMerchantRefIdTxn(int merchantRefId, int bankId, int hostRefId)
        {
            // Unlike the list query, this lookup has no IsDeleted condition.
            return DataAccess.QueryFirst<MiGSAccountVM>("select * from \"MiGSAccount\" where \"MerchantRefId\" = @merchantRefId and \"BankId\" = @bankId"
                + " and \"HostRefId\" = @hostRefId", new { merchantRefId, bankId, hostRefId });
        }
    }

    public static class ShadowBalanceDBHelper
    {
        /// <summary>Adds the amount to what the merchant has consumed, within its limit; true when it fits or the merchant has no limit.</summary>
        public static bool Reserve(int merchantRefId, decimal amount)
        {
            // The limit check and the increment run as one update, so two reservations cannot both
            // pass on the same headroom. When no row changes, the second query tells the cases
            // apart: no ShadowBalance row yields null (no limit, true), while an existing row
            // means the limit would be exceeded (false). Example: Consumed 900 and MaxLimit 1000;
            // reserving 100 gives 1000 <= 1000 and succeeds, while 150 gives 1050, so nothing is
            // updated and false is returned.
            return DataAccess.Execute("update \"ShadowBalance\" set \"Consumed\" = \"Consumed\" + @amount where \"MerchantRefId\" = @merchantRefId"
                + " and \"Consumed\" + @amount <= \"MaxLimit\"", new { merchantRefId, amount }) == 1
                || DataAccess.Scalar("select 1 from \"ShadowBalance\" where \"MerchantRefId\" = @merchantRefId", new { merchantRefId }) == null;
        }
    }
}
