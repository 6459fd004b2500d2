using System;
using System.Collections.Generic;

namespace Common.DbPropertyLayer
{
    /// <summary>A page of an invoice-cloud merchant's external transactions and how many match in all.</summary>
    public class VWExternalTransaction
    {
        public List<ExternalTransaction> ExternalTransaction { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>A row of the ExternalTransaction view: a transaction of an invoice-cloud merchant (invoice or order payment).</summary>
    public class ExternalTransaction
    {
        public long WalletRefNumber { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string JournalNo { get; set; }
        public string InvoiceId { get; set; }
        public string OrderId { get; set; }
        public string BillerId { get; set; }
        public int PaymentMethod { get; set; }
        /// <summary>1 paid, 2 failed.</summary>
        public int InvoiceStatus { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string Mobile { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>A row of a transaction search, with the count and net totals of all matching rows.</summary>
    public class SearchTransactionByDate
    {
        public int TotalCount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalFeesAmount { get; set; }
        public long ID { get; set; }
        public DateTime? Date { get; set; }
        public decimal? Amount { get; set; }
        public decimal? FeeAmount { get; set; }
        public decimal? TipAmount { get; set; }
        public int TxnTypeId { get; set; }
        public int? ResponseCode { get; set; }
        public bool IsRefund { get; set; }
        public bool IsRefunded { get; set; }
        public decimal TotalAmountRefunded { get; set; }
        public int? HostRefId { get; set; }
        public int? CurrencyId { get; set; }
        public string Currency { get; set; }
        public string CardHolderName { get; set; }
        public bool HasToken { get; set; }
        public string AuthCode { get; set; }
        public decimal TotalAmountByCard { get; set; }
        public decimal TotalAmountByPoint { get; set; }
        public string URN { get; set; }
        public string TerminalId { get; set; }
        public long? OriginalTxnId { get; set; }
        public int TransactionMethodId { get; set; }
        public string RefundReason { get; set; }
        public int? RefundSource { get; set; }
        public string RefundUserCreatorName { get; set; }
        public long? NPSSettlementLastTransactionId { get; set; }
        public string CardNo { get; set; }
        public long? RRN { get; set; }
        public string STAN { get; set; }
        public string ExternalReceiptNo { get; set; }
        public string Mobile { get; set; }
        public bool? IsCaptured { get; set; }
    }

    /// <summary>The approved transactions of one channel (GroupName, a TransactionChannel name): count and net amounts.</summary>
    public class TransactionSelectByMerchantRef
    {
        public string GroupName { get; set; }
        public int TotalCount { get; set; }
        public decimal? TotalAmount { get; set; }
        public decimal? TotalTipsAmount { get; set; }
        public decimal? TotalFeesAmount { get; set; }
    }

    /// <summary>The net amount of one channel on one day.</summary>
    public class TransactionSelectByMerchantRefDate
    {
        public string GroupName { get; set; }
        public DateTime TDate { get; set; }
        public decimal TotalAmount { get; set; }
    }

    /// <summary>The net amount of an hour (Day), a day of the month (Week) or a week of the month (Month).</summary>
    public class TransactionChartByDurationType
    {
        public string GroupName { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class PaginatedResult<T>
    {
        public List<T> Items { get; set; }
        public int TotalCount { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>A row of the order-transaction reports; amounts in major units.</summary>
    public class OrderTransactionsDTO
    {
        public long TransactionId { get; set; }
        public string OrderId { get; set; }
        public DateTime Date { get; set; }
        public string MerchantName { get; set; }
        public string MerchantMobileNumber { get; set; }
        public int TransactionType { get; set; }
        public string TransactionTypeName { get; set; }
        public int? Platform { get; set; }
        public int? Status { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public bool IsSettled { get; set; }
        /// <summary>When the merchant is paid: the day of the transaction plus MomoPayTransferAfterDeliveryDays (operation reports).</summary>
        public DateTime? SettlementDate { get; set; }
    }
}
