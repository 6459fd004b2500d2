/*
 * Serves the app's notification inbox. GetNotificationListReq fetches a page of MobileNotification
 * items, each of which may carry a Transaction summary. ChangeNotificationSeenReq marks one
 * notification as seen.
 */
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A page (from 1) of the calling user's notifications, newest first.</summary>
    public class GetNotificationListReq : PayLinkRequestBase
    {
        public int CurrentPage { get; set; }
    }

    public class GetNotificationListRes : PayLinkResponseBase
    {
        public List<MobileNotification> Notifications { get; set; }
    }

    public class MobileNotification
    {
        public long Id { get; set; }
        /// <summary>
        /// Date and Time are separate strings, with no format imposed by this type.
        /// </summary>
        public string Date { get; set; }
        public string Time { get; set; }
        public bool IsSend { get; set; }
        public string Message { get; set; }
        public string MobileNumber { get; set; }
        /// <summary>
        /// Paid and Seen are separate flags. ChangeNotificationSeenReq changes Seen.
        /// </summary>
        public bool Paid { get; set; }
        public bool Seen { get; set; }
        public Transaction Transaction { get; set; }
    }

    /// <summary>The summary of the transaction a notification tells of.</summary>
    public class Transaction
    {
        public string ExternalTxnId { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// The amount as text. TxnAmount holds it as a decimal, and nothing here keeps the two
        /// consistent.
        /// </summary>
        public string Amount { get; set; }
        public decimal TxnAmount { get; set; }
        public long TxnId { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public int TransactionTypeId { get; set; }
        public string TransactionTypeName { get; set; }
    }

    public class ChangeNotificationSeenReq : PayLinkRequestBase
    {
        /// <summary>
        /// A string, while MobileNotification.Id is a long, so the caller converts it; for example,
        /// Id 42 is sent as "42".
        /// </summary>
        public string NotificationId { get; set; }
    }

    public class ChangeNotificationSeenRes : PayLinkResponseBase
    {
        /// <summary>
        /// Set in the reply to tell whether the seen state was changed.
        /// </summary>
        public bool Ischanging { get; set; }
    }
}
