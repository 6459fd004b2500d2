namespace SOLRANEX.Utilities
{
    public static class MobileNumberExtensions
    {
        /// <summary>The number without a leading '+' (international form written as digits only).</summary>
        public static string ToRemovePlusSignFromMobileNumber(this string mobileNumber)
        {
            return mobileNumber?.Trim().TrimStart('+');
        }
    }
}
