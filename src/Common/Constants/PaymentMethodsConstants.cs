namespace Common.Constants
{
    public static class ApplePayConstants
    {
        /// <summary>The Apple Pay calls; each is posted to the host's {ServerIP}/{name}.</summary>
        public enum TrasnactionType
        {
            StartAttempt
        }
    }

    public static class SamsungConstants
    {
        /// <summary>The Samsung Pay calls; WEB creates a web-checkout transaction.</summary>
        public enum TrasnactionType
        {
            WEB
        }

        public const string ArabicLang = "ar";
        public const string EnglishLang = "en";
    }

    /// <summary>Whether a host was reached and answered.</summary>
    public enum RoutingResult
    {
        Success,
        Failed
    }

    /// <summary>The statuses of a stored 3-D Secure transaction.</summary>
    public enum ThreeDSTxnStatus
    {
        Pending = 0
    }
}
