namespace Common.Constants
{
    /// <summary>Keys of the texts in the NotificationMessage table.</summary>
    public enum NotificationMessagesEnum
    {
        PushOrderCreated,
        TransactionReceiptEmailSubject,
        TransactionReceiptEmailBody
    }
}
