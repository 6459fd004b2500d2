/*
 * Transaction search, receipt fetch and receipt sending messages. SearchTransactionByDateReq
 * filters and pages a merchant's transactions. Results come back grouped per day as
 * CommonTransactionDataList, each row a CommonTransactionData whose amounts, ids and dates are all
 * strings. FetchCustomerReceiptReq looks up one receipt, and SendtransactionReceiptReq names an
 * address and the transaction to send.
 */
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using System;
using System.Collections.Generic;
using System.Data;

namespace Common.Message.TransactionMessages
{
    /// <summary>
    /// A page of a merchant's transactions: the filters left null are not applied; dtTypesIDs holds the message types
    /// to keep unless AllTypes; SortCol 0 Date, 1 Amount, 2 ID.
    /// </summary>
    public class SearchTransactionByDateReq
    {
        public DateTime? startDate { get; set; }
        public DateTime? endDate { get; set; }
        public string ExternalReceiptNumber { get; set; }
        public long? TransId { get; set; }
        public int MerchantRefID { get; set; }
        public int? BankId { get; set; }
        /// <summary>
        /// A nullable decimal, while MerchantRefID is a required int.
        /// </summary>
        public decimal? TerminalID { get; set; }
        public string Mobile { get; set; }
        public string URN { get; set; }
        /// <summary>
        /// The page is set by two ints; SortDir is free text beside the numeric SortCol.
        /// </summary>
        public int DisplayLength { get; set; }
        public int DisplayStart { get; set; }
        public int SortCol { get; set; }
        public string SortDir { get; set; }
        public bool AllTypes { get; set; }
        /// <summary>
        /// The type ids come as a DataTable rather than a list.
        /// </summary>
        public DataTable dtTypesIDs { get; set; }
    }

    /// <summary>The transactions of one day and their net total.</summary>
    public class CommonTransactionDataList
    {
        public string Date { get; set; }
        /// <summary>
        /// The day total is already a string, like every amount in CommonTransactionData.
        /// </summary>
        public string DateTotalAmount { get; set; }
        public List<CommonTransactionData> DateTransactions { get; set; }
    }

    public class CommonTransactionData
    {
        /// <summary>
        /// A string here, but a long in FetchCustomerReceiptRes and SendtransactionReceiptReq.
        /// </summary>
        public string TransactionId { get; set; }
        public string OriginalTxnId { get; set; }
        public string Amnt { get; set; }
        public string FeeAmnt { get; set; }
        public string AmountTrxn { get; set; }
        public string TipAmnt { get; set; }
        public string Status { get; set; }
        public string ResCodeDesc { get; set; }
        public string Currency { get; set; }
        public string SenderName { get; set; }
        public string TxnDateTime { get; set; }
        public bool HasToken { get; set; }
        public string AuthCode { get; set; }
        public bool IsPointTrasnaction { get; set; }
        public string RelatedTxnTotalAmount { get; set; }
        public string TransType { get; set; }
        public string TransactionChannel { get; set; }
        public bool IsSend { get; set; }
        public string MerchantReference { get; set; }
        public string TerminalId { get; set; }
        public bool IsCardPresent { get; set; }
        public bool IsRefund { get; set; }
        public string RefundReason { get; set; }
        public string RefundSource { get; set; }
        public string RefundUserCreator { get; set; }
        public bool IsRefundEnabled { get; set; }
        /// <summary>
        /// Text, while RefundButton is an int.
        /// </summary>
        public string RemainingRefundAmount { get; set; }
        public int RefundButton { get; set; }
        public bool IsMustVoidTotalAmount { get; set; }
        public bool ISForceSendCVCForRefund { get; set; }
        public string CardNo { get; set; }
        public string CardType { get; set; }
        public string ReceiptNo { get; set; }
        public string STAN { get; set; }
        public string RRN { get; set; }
        public string MobileNumber { get; set; }
        public string ExternalTxnId { get; set; }
        /// <summary>
        /// A TxnIcon value rather than text.
        /// </summary>
        public TxnIcon TxnIcon { get; set; }
    }

    /// <summary>One transaction's receipt, by TransactionId or ExternalReceiptNo; with MerchantId or MerchantRefId, only that merchant's.</summary>
    public class FetchCustomerReceiptReq
    {
        public string TransactionId { get; set; }
        public string ExternalReceiptNo { get; set; }
        public string MerchantId { get; set; }
        /// <summary>
        /// Nullable, so the merchant filter can be left out.
        /// </summary>
        public int? MerchantRefId { get; set; }
    }

    public class FetchCustomerReceiptRes : ResponseBase
    {
        public long TransactionId { get; set; }
        public string MerchantName { get; set; }
        /// <summary>
        /// Returned as strings, though the request's MerchantRefId is an int.
        /// </summary>
        public string MerchantRefId { get; set; }
        public string TerminalNodeId { get; set; }
        public string ReceiptNo { get; set; }
        /// <summary>Amount, tip and fee, in minor units of CurrencyId.</summary>
        public decimal TransTotalAmount { get; set; }
        public int CurrencyId { get; set; }
        public string CardHolderName { get; set; }
        public string MaskCard { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime TransactionDateTime { get; set; }
        public string ReceiptToken { get; set; }
        public NotificationData NotificationObject { get; set; }
    }

    public class SendtransactionReceiptReq
    {
        public string EmailTo { get; set; }
        public string ExternalReceiptNo { get; set; }
        /// <summary>
        /// An int here, but a string in CommonTransactionData.
        /// </summary>
        public int TransactionChannel { get; set; }
        public long TransactionId { get; set; }
        public string MerchantId { get; set; }
    }

    public class SendtransactionReceiptRes : ResponseBase
    {
    }
}
