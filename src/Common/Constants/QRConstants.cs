namespace Common.Constants
{
    /// <summary>The names and kinds of the extra fields of a QR payment.</summary>
    public static class QRConstants
    {
        public const string CountryCode = "EG";
        public const string Tips = "Tips";
        public const string ConvenienceFee = "ConvenienceFee";
        public const string MobileNumber = "MobileNumber";
        public const string LoyaltyNumber = "LoyaltyNumber";
        public const string CustomerLabel = "CustomerLabel";
        public const string PurposeOfTransaction = "PurposeOfTransaction";
        public const string BillNumber = "BillNumber";
        public const string StoreLabel = "StoreLabel";
        public const string ReferenceLabel = "ReferenceLabel";
        public const string TerminalLabel = "TerminalLabel";
        public const string EditText = "EditText";
        public const string Number = "Number";
        public const string Text = "Text";
    }

    public static class MtnQrGeneratorConstants
    {
        public const string MtnQrGeneratorServiceNotAllowed = "The MoMo QR generator is not allowed for this merchant";
    }

    public static class SOLRANEXConstants
    {
        public const string EGPCurrencyCode = "818";
    }

    /// <summary>The fields a request to the wallet system (PWMS) signs.</summary>
    public enum SecureHashKeys
    {
        Amount,
        ChannelId,
        MID,
        TID
    }

    /// <summary>The wallet system's (PWMS) actions: the path each request is posted to.</summary>
    public enum PWMSCommunicatorActions
    {
        GenerateQuickCode,
        M2MTransfer,
        RequestToPay,
        ConfirmRefundTransfer
    }
}
