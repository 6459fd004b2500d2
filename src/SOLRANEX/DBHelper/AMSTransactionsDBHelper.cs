using Common.DbPropertyLayer;

namespace SOLRANEX.DBHelper
{
    public static class AMSTransactionsDBHelper
    {
        public static AMSTransactions GetAMSTransactionByTxnId(long txnId)
        {
            return DataAccess.QueryFirst<AMSTransactions>("select * from \"AMSTransactions\" where \"TxnId\" = @txnId", new { txnId });
        }
    }
}
