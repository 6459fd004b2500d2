/*
 * Messages for the merchant's transaction views: filtering and paging transactions, building the
 * dashboard chart, fetching a receipt link, and sending receipts or notices by e-mail or SMS.
 * FilterTransactionRes has one group of fields for each kind of filter request: TransactionsList
 * with TotalCount for external transactions, and Transactions with the all-transaction totals for
 * card history. NotificationData travels inside both SendEmailReq and SendSmsReq, so the same
 * template values serve both channels. All classes hold data only.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.TransactionMessages;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>
    /// A merchant's transactions. An invoice-cloud merchant pages its external transactions (identifiers,
    /// MerchantLevel, InvoiceStatus, StartDate..EndDate, ItemPerPage, PageNumber); any other merchant gets its
    /// card-transaction history by day (DateFrom/DateTo yyyyMMdd[HHmmss], Channel, DisplayStart/DisplayLength).
    /// </summary>
    public class FilterTransactionReq : PayLinkRequestBase
    {
        /// <summary>
        /// Each identifier is nullable, so null leaves that filter unset.
        /// </summary>
        public long? WealetRefNumber { get; set; }
        public long? JournalNo { get; set; }
        public long? InvoiceId { get; set; }
        public long? OrderId { get; set; }
        /// <summary>
        /// Not nullable, so an unset request carries the enum's zero member rather than no filter.
        /// </summary>
        public ExternalPaymentMethod PaymentMethod { get; set; }
        public MerchantLevel MerchantLevel { get; set; }
        public int? InvoiceStatus { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? ItemPerPage { get; set; }
        public int? PageNumber { get; set; }
        public string SortOrder { get; set; }
        /// <summary>
        /// Both SortColumn and SortColumnList are present, so a single sort column and a list can
        /// be sent at once.
        /// </summary>
        public Helper.MerchantLevelColumn SortColumn { get; set; }
        public List<Helper.MerchantLevelColumn> SortColumnList { get; set; }

        /// <summary>
        /// Strings, unlike the DateTime StartDate and EndDate above, so the history code has to
        /// parse them.
        /// </summary>
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public string NetworkReference { get; set; }
        public string TrxnId { get; set; }
        public bool IsPrimaryMerchant { get; set; }
        public string FilterTerminalId { get; set; }
        public string ConsumerMobile { get; set; }
        public string MerchantReference { get; set; }
        public int DisplayLength { get; set; }
        public int DisplayStart { get; set; }
        /// <summary>
        /// SortCol and SortDir sort the card history, beside SortColumn and SortOrder for the
        /// external transactions; unset SortCol arrives as 0.
        /// </summary>
        public int SortCol { get; set; }
        public string SortDir { get; set; }
        public string Channel { get; set; }
        public string FetchType { get; set; }
    }

    public class FilterTransactionRes : PayLinkResponseBase
    {
        /// <summary>
        /// Nullable dates, so a response can leave the range out.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int TotalCount { get; set; }
        public List<ExternalTransaction> TransactionsList { get; set; }

        /// <summary>
        /// The totals and the Transactions list belong with the card history; TransactionsList and
        /// TotalCount above belong with the external transactions.
        /// </summary>
        public int TotalCountAllTransaction { get; set; }
        public decimal TotalAmountAllTransaction { get; set; }
        public decimal TotalAmountTipsTransaction { get; set; }
        public List<CommonTransactionDataList> Transactions { get; set; }
    }

    /// <summary>The dashboard: totals per channel, and the chart of DurationType or, without it, the timeline by day or month.</summary>
    public class BuildTransactionChartReq : PayLinkRequestBase
    {
        public bool IsPrimaryMerchant { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public string FilterTerminalId { get; set; }
        public string Channel { get; set; }
        public string ConsumerMobile { get; set; }
        public string NetworkReference { get; set; }
        public DurationType? DurationType { get; set; }
    }

    public class BuildTransactionChartRes : PayLinkResponseBase
    {
        public int TotalCountCardTransaction { get; set; }
        /// <summary>
        /// Counts are ints but amounts are strings, so adding amounts together needs parsing first.
        /// </summary>
        public string TotalAmountCardTransaction { get; set; }
        public int TotalCountPointTransaction { get; set; }
        public string TotalAmountPointTransaction { get; set; }
        public int TotalCountTahweelTransaction { get; set; }
        public string TotalAmountTahweelTransaction { get; set; }
        public int TotalCountmVisaTransaction { get; set; }
        public string TotalAmountmVisaTransaction { get; set; }
        public int TotalCountDisputeTransaction { get; set; }
        public string TotalAmountDisputeTransaction { get; set; }
        public int TotalCountCashTransaction { get; set; }
        public string TotalAmountCashTransaction { get; set; }
        public int TotalCountAllTransaction { get; set; }
        public string TotalAmountAllTransaction { get; set; }
        public string TotalAmountTipsTransaction { get; set; }
        /// <summary>
        /// TransactionsByDurationCategory is filled for a DurationType and TransactionsTimeline
        /// without one, as the class summary describes.
        /// </summary>
        public TimelineChartByDurationType TransactionsByDurationCategory { get; set; }
        public TimelineChartModel TransactionsTimeline { get; set; }
        /// <summary>
        /// Tells whether TransactionsTimeline runs by day rather than by month.
        /// </summary>
        public bool IsDays { get; set; }
    }

    public class GetReceiptLinkReq : PayLinkRequestBase
    {
        public long TransactionId { get; set; }
    }

    public class GetReceiptLinkRes : PayLinkResponseBase
    {
        public string ReceiptLink { get; set; }
    }

    public class SendReceiptToEmailReq : PayLinkRequestBase
    {
        public string EmailTo { get; set; }
        public string ExternalReceiptNo { get; set; }
        /// <summary>
        /// TransactionChannel is a plain int, so unset arrives as 0.
        /// </summary>
        public int TransactionChannel { get; set; }
        /// <summary>
        /// TransactionId is a long here but a string in SendSmsReq.
        /// </summary>
        public long TransactionId { get; set; }
    }

    public class SendReceiptToEmailRes : PayLinkResponseBase
    {
    }

    /// <summary>What a payment-link request or receipt mail or SMS tells; its fields fill the templates' placeholders.</summary>
    public class NotificationData
    {
        public NotificationType NotificationType { get; set; }
        public string TransactionAmount { get; set; }
        public string PaymentRefNumber { get; set; }
        public string PayLink { get; set; }
        public string PayerName { get; set; }
        public string Description { get; set; }
    }

    public class SendEmailReq : PayLinkRequestBase
    {
        public string EmailAddress { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        /// <summary>Base64.</summary>
        public string EmailAttachment { get; set; }
        /// <summary>
        /// AttachmentType, media type and name describe EmailAttachment and have no meaning when it
        /// is empty.
        /// </summary>
        public AttachmentType AttachmentType { get; set; }
        public string EmailAttachmentMediaType { get; set; }
        public string EmailAttachmentName { get; set; }
        public NotificationData NotificationData { get; set; }
        /// <summary>
        /// Nullable, so a mail need not name a transaction reference.
        /// </summary>
        public long? BraroNiaRefNo { get; set; }
    }

    public class SendEmailRes : PayLinkResponseBase
    {
    }

    public class SendSmsReq : PayLinkRequestBase
    {
        public string MobileNumber { get; set; }
        public string SmsMessage { get; set; }
        public NotificationData NotificationData { get; set; }
        /// <summary>
        /// ExternalReceiptNo and TransactionId match the receipt fields of SendReceiptToEmailReq,
        /// with TransactionId held as a string.
        /// </summary>
        public string ExternalReceiptNo { get; set; }
        public string TransactionId { get; set; }
    }

    /// <summary>
    /// Empty, so whether the SMS was sent is told only through PayLinkResponseBase.
    /// </summary>
    public class SendSmsRes : PayLinkResponseBase
    {
    }
}
