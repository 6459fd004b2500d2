/*
 * Reads application versions, exchange rates and whole reference tables. The "latest" lookups pick
 * the row with the highest Id.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace SOLRANEX.DBHelper
{
    public static class AppVersionDBHelper
    {
        public static AppVersion GetLastAppVersion(string productId)
        {
            // Latest means highest Id for the product, not a comparison of version numbers.
            return DataAccess.QueryFirst<AppVersion>(
                "select * from \"AppVersion\" where \"ProductId\" = @productId order by \"Id\" desc limit 1", new { productId });
        }

        public static AppVersion GetAppVersionByVersion(string versionNo, string productId)
        {
            // Matches the version text exactly, so versions written differently, such as with
            // extra parts, are different versions.
            return DataAccess.QueryFirst<AppVersion>(
                "select * from \"AppVersion\" where \"ProductId\" = @productId and \"VersionNo\" = @versionNo", new { productId, versionNo });
        }
    }

    public static class ExchangeRateDBHelper
    {
        public static ExchangeRate GetExchangeRate(long id)
        {
            return DataAccess.QueryFirst<ExchangeRate>("select * from \"ExchangeRate\" where \"Id\" = @id", new { id });
        }

        public static ExchangeRate GetExchangeRateByCurrCode(string currencyCode)
        {
            // When several rates share a currency code, the most recently inserted (highest Id) is
            // returned.
            return DataAccess.QueryFirst<ExchangeRate>(
                "select * from \"ExchangeRate\" where \"CurrencyCode\" = @currencyCode order by \"Id\" desc limit 1", new { currencyCode });
        }
    }

    public static class ReferenceDataDBHelper
    {
        public static List<T> GetAll<T>(string table) where T : new()
        {
            // The table name is placed inside double quotes, so it must match the table's exact
            // case. T needs a parameterless constructor for the row mapping.
            return DataAccess.Query<T>("select * from \"" + table + "\"");
        }
    }
}
