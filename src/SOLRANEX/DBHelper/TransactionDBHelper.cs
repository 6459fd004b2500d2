using Common.DbPropertyLayer;

namespace SOLRANEX.DBHelper
{
    public static class TransactionDBHelper
    {
        public static Transaction GetTransaction(long id)
        {
            return DataAccess.QueryFirst<Transaction>("select * from \"Transaction\" where \"ID\" = @id", new { id });
        }
    }
}
