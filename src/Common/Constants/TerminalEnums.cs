namespace Common.Constants
{
    /// <summary>The terminal types of RegisterTerminalService's TerminalType field (1 to 5), and the PayLink terminal type ids of
    /// the TerminalType table that order confirmation accepts.</summary>
    public enum TerminalType
    {
        WebTerminal = 1,
        DigitalQR = 2,
        mPos = 3,
        POS = 4,
        VirtualPOS = 5,
        PayLink = 103,
        PayLinkMOTO = 106
    }

    public enum TerminalStatusEnum
    {
        Free = 1,
        Deployed = 2,
        Pending = 7
    }

    /// <summary>RegisterTerminalService's UserNameType: the user is named after its mobile number (1) or not (2).</summary>
    public enum IsMobile
    {
        IsMobile = 1,
        IsMobilePortal = 2
    }

    public enum NotificationMethod
    {
        SMS = 1,
        Email = 2,
        SMSAndEmail = 3,
        None = 4
    }

    public enum UserStatus
    {
        Active = 0
    }

    public enum BankHostTypes
    {
        MiGS = 1,
        MPGS = 2,
        CYBERSOURCE = 3
    }

    public enum MerchantNotificationMethods
    {
        Email = 2
    }
}
