using SOLRANEX.DBHelper;
using System;

namespace Framework.Manager
{
    /// <summary>Short codes for long links (receipt links sent by SMS), kept in the ShortUrl table.</summary>
    public static class UrlShortenerManager
    {
        /// <summary>The code of the link, null when it could not be stored.</summary>
        public static string GetShortUrl(string longUrl)
        {
            try
            {
                string code = Guid.NewGuid().ToString("N").Substring(0, 8);
                DataAccess.Execute("insert into \"ShortUrl\" (\"Code\", \"LongUrl\") values (@code, @longUrl)", new { code, longUrl });
                return code;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex);
                return null;
            }
        }
    }
}
