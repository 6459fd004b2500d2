/*
 * Reads a tokenization account or a touch-point account by its Id.
 */
using Common.DbPropertyLayer;

namespace SOLRANEX.DBHelper
{
    public static class TokenizationAccountDBHelper
    {
        public static TokenizationAccount GetTokenizationAccount(int id)
        {
            // Reads the whole row by its primary key.
            return DataAccess.QueryFirst<TokenizationAccount>("select * from \"TokenizationAccount\" where \"Id\" = @id", new { id });
        }
    }

    public static class TouchPointAccountDBHelper
    {
        public static TouchPointAccount GetTouchPointAccount(long id)
        {
            return DataAccess.QueryFirst<TouchPointAccount>("select * from \"TouchPointAccount\" where \"Id\" = @id", new { id });
        }
    }
}
