namespace Common.Constants
{
    /// <summary>The wallet system's currency, as it names it in English and Arabic.</summary>
    public static class PWMSCommunicatorConstants
    {
        public const string Currency = "EGP";
        public const string CurrencyAr = "ج.م";
    }
}
