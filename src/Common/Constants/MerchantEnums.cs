namespace Common.Constants
{
    /// <summary>The payment methods the pay page offers.</summary>
    public enum PLPaymentMethod
    {
        NONE = 0,
        All = 1,
        DigQR = 2,
        CardOrCash = 3
    }

    /// <summary>Terminal type ids (TerminalType table).</summary>
    public enum TerminalTypeIdentifier
    {
        Ecommerce = 103,
        MobileShop = 106
    }

    public enum SMSAPIType
    {
        UpgMessaging
    }

}
