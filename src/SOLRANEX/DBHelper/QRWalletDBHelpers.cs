using Common.DbPropertyLayer;

namespace SOLRANEX.DBHelper
{
    public static class CountryDBHelper
    {
        /// <summary>The country with this numeric code, or with this ISO code when the number is 0.</summary>
        public static Country GetCountry(int id, string iso)
        {
            return DataAccess.QueryFirst<Country>("select * from \"Country\" where \"Id\" = @id or (@id = 0 and \"Iso\" = @iso)", new { id, iso });
        }
    }
}
