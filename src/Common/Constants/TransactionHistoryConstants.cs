namespace Common.Constants
{
    public static partial class MwServerConstants
    {
        public const string EmailSubject = "EmailSubject";
        public const string SMSText = "SmsMessage";
        public const string PageSizeInvalidValue = "PageSize must be 1 or more";
        public const string PageNumberInvalidValue = "PageNumber must be 1 or more";
    }

    public static partial class ConfParameterConstants
    {
        public const string EnableMultiRefundTransaction = "EnableMultiRefundTransaction";
        public const string IsEnableOfflineRefundNPS = "IsEnableOfflineRefundNPS";
        public const string MomoPayTransferAfterDeliveryDays = "MomoPayTransferAfterDeliveryDays";
        public const string OrderRequestSubjectEmailTemplate = "OrderRequestSubjectEmailTemplate";
        public const string OrderRequestBodyEmailTemplate = "OrderRequestBodyEmailTemplate";
        public const string OrderPaymentSubjectEmailTemplate = "OrderPaymentSubjectEmailTemplate";
        public const string OrderPaymentBodyEmailTemplate = "OrderPaymentBodyEmailTemplate";
        public const string OrderRequestARSMSTemplate = "OrderRequestARSMSTemplate";
        public const string OrderRequestENSMSTemplate = "OrderRequestENSMSTemplate";
        public const string OrderPaymentARSMSTemplate = "OrderPaymentARSMSTemplate";
        public const string OrderPaymentENSMSTemplate = "OrderPaymentENSMSTemplate";
        public const string TransactionSMSTemplate = "TransactionSMSTemplate";
        public const string TransactionReceiptSubjectEmailTemplate = "TransactionReceiptSubjectEmailTemplate";
        public const string TransactionReceiptBodyEmailTemplate = "TransactionReceiptBodyEmailTemplate";
    }

    /// <summary>The actions told to a bank's notification host.</summary>
    public static class BankNotificationManagementConstants
    {
        public const string Sale = "Sale";
        public const string PaymentLinkRequest = "PaymentLinkRequest";
        public const string SendReceipt = "SendReceipt";
    }

    /// <summary>What a payment-link mail or SMS tells of.</summary>
    public enum NotificationType
    {
        Request = 1,
        Receipt = 2,
        Transaction = 3
    }

    public enum AttachmentType
    {
        Document = 1,
        Image = 2
    }

    /// <summary>The period of the dashboard chart; Custome takes DateFrom and DateTo.</summary>
    public enum DurationType
    {
        Day = 1,
        Week = 2,
        Month = 3,
        Custome = 4
    }

    /// <summary>The days of the week chart, as days after the week's Monday.</summary>
    public enum WeekDaysForTransactionChartEnum
    {
        Mon = 0,
        Tue = 1,
        Wed = 2,
        Thu = 3,
        Fri = 4,
        Sat = 5,
        Sun = 6
    }

    /// <summary>The weeks of the month chart.</summary>
    public enum MonthWeeksForTransactionChartEnum
    {
        W1 = 1,
        W2 = 2,
        W3 = 3,
        W4 = 4,
        W5 = 5
    }

    public enum TotalDaysForTransactionChartEnum
    {
        Total = 1
    }

    /// <summary>How the merchant app offers the refund of a transaction.</summary>
    public enum RefundMode
    {
        DefaultRefundMode = 1,
        AuthorizeRefundMode = 2,
        SwitchRefundMode = 3,
        OfflineRefundMode = 4,
        SpecialForceRefundMode = 5,
        SpecialWBSPreAuthRefundMode = 6
    }

    public enum RefundSource
    {
        MerchantPortal = 1,
        MerchantApp = 2,
        BackOffice = 3
    }

    /// <summary>The icon the merchant app shows beside a transaction.</summary>
    public enum TxnIcon
    {
        IncomingTransaction = 1,
        OutgoingTransaction = 2,
        RefundedSent = 3,
        AuthSent = 4,
        CanceledSent = 5
    }

    /// <summary>Which external transactions of an invoice-cloud merchant are listed: its own, its sub-merchants', or both.</summary>
    public enum MerchantLevel
    {
        Merchant = 0,
        SubMerchants = 1,
        All = 2
    }

    /// <summary>How an external transaction was paid; None searches every method.</summary>
    public enum ExternalPaymentMethod
    {
        None = 0,
        Card = 1,
        Wallet = 2,
        Cash = 4
    }
}
