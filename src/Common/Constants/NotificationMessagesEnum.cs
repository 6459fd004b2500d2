/*
 * Lists the keys of notification texts, from a push message and receipt placeholders to refund
 * notices.
 */
namespace Common.Constants
{
    /// <summary>Keys of the texts in the NotificationMessage table.</summary>
    public enum NotificationMessagesEnum
    {
        /// <summary>
        /// The members have no explicit values, so they number from 0 in order; inserting a member
        /// shifts every later number stored as an int.
        /// </summary>
        PushOrderCreated,
        TipFeePlaceHolder,
        ConvenienceFeePlaceholder,
        MobileNumberPlaceHolder,
        LoyaltyPlaceHolder,
        CustomerLabelPlaceHolder,
        PurposePlaceHolder,
        BillNumberPlaceHolder,
        StorePlaceHolder,
        ReferenceLabelPlaceHolder,
        TerminalLabelPlaceHolder,
        TransactionReceiptEmailSubject,
        TransactionReceiptEmailBody,
        MerchantRefunded,
        MerchantReceivesRefund
    }
}
