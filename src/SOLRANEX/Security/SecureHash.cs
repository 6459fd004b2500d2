/*
 * Builds a canonical string from request parameters and signs it with HMAC-SHA256 under a shared
 * key. The other side must build the string the same way to get a matching hash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SOLRANEX.Security
{
    public static class SecureHash
    {
        /// <summary>The signed string: "key=value" pairs sorted by key, joined with '&amp;'.</summary>
        public static string ComposeData(Dictionary<string, string> requestParameters)
        {
            // A null map gives an empty string, which can still be hashed.
            if (requestParameters == null)
            {
                return string.Empty;
            }
            // The ordinal sort puts upper case before lower case: {b=2, A=1, a=3} gives
            // "A=1&a=3&b=2". Keys and values are not escaped.
            return string.Join("&", requestParameters.OrderBy(p => p.Key, System.StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        public static string ComposeData(SortedList<string, string> requestParameters)
        {
            // The SortedList is copied and sorted again by ordinal order, so its own comparer does
            // not affect the result.
            return ComposeData(requestParameters == null ? null : new Dictionary<string, string>(requestParameters));
        }

        /// <summary>HMAC-SHA256 of the data under the key, as upper-case hex.</summary>
        public static string GenerateSecureHash(string data, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                // Each of the 32 hash bytes becomes two upper-case hex digits, 64 characters in
                // all.
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2")));
            }
        }
    }
}
