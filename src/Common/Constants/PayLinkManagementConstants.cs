namespace Common.Constants
{
    /// <summary>Where the invoice cloud sends a merchant cash OTP.</summary>
    public enum OtpType
    {
        None = 0,
        MobileNo = 1,
        Email = 2
    }

    /// <summary>What a card-gateway transaction asks of the gateway.</summary>
    public enum MiGSExecuteTxnResultMessageAction
    {
        AuthAndCapture = 1
    }

    public static partial class MwServerConstants
    {
        public const string InvalidOtpType = "Invalid OTP type";
    }

    public static partial class ConfParameterConstants
    {
        public const string PortalServiceURL = "PortalServiceURL";
    }
}
