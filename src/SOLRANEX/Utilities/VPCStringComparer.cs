using System;
using System.Collections.Generic;

namespace SOLRANEX.Utilities
{
    /// <summary>The order of the fields a MiGS (VPC) secure hash signs: ordinal, as the gateway sorts them.</summary>
    public class VPCStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.CompareOrdinal(x, y);
        }
    }
}
