using System.Collections.Generic;

namespace SOLRANEX.Security
{
    /// <summary>The signed string of a request to the wallet system; composed as SecureHash composes it.</summary>
    public static class SecureHashGenerator
    {
        public static string ComposeData(Dictionary<string, string> requestParameters)
        {
            return SecureHash.ComposeData(requestParameters);
        }
    }
}
