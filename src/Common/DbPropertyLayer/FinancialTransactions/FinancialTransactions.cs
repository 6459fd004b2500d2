/*
 * Holds the shapes behind the financial-transaction screens, one set for a merchant and one for a
 * bank's operations. Each set has a totals result, a paged query model and an export model with
 * the same filters but no paging. Both namespaces declare classes with the same names, so code
 * importing both must qualify them. The totals are in minor units, while Legs holds major units.
 */
using System;

namespace Common.DbPropertyLayer.FinancialTransactions.Merchant
{
    /// <summary>A merchant's totals, in minor units: sales, refunds to customers, transfers to the merchant, refunds not yet done.</summary>
    public class CalculateTotals
    {
        /// <summary>
        /// With a currency of two decimal places, 12345 here is 123.45.
        /// </summary>
        public decimal AvailableBalance { get; set; }
        public decimal TotalSales { get; set; }
        public decimal TotalTransfer { get; set; }
        public decimal TotalCustomerRefund { get; set; }
        public decimal PendingMerchantRefunds { get; set; }
    }

    public class CalculateTotals_Model
    {
        public int MerchantRefId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? Platform { get; set; }
        public string OrderId { get; set; }
        public int? TransactionType { get; set; }
        public int? TransactionStatus { get; set; }
        /// <summary>
        /// No range check is made here, so a zero or negative page value reaches the query
        /// unchanged.
        /// </summary>
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    /// <summary>
    /// This model carries the same filters as CalculateTotals_Model but has no PageSize or
    /// PageNumber.
    /// </summary>
    public class ExportToCSV_Model
    {
        public int MerchantRefId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? Platform { get; set; }
        public string OrderId { get; set; }
        public int? TransactionType { get; set; }
        public int? TransactionStatus { get; set; }
    }
}

namespace Common.DbPropertyLayer.FinancialTransactions.Operation
{
    /// <summary>A bank's totals, in minor units.</summary>
    public class CalculateTotals
    {
        public decimal TotalSales { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal TotalMerchantSettlement { get; set; }
        public decimal TotalCustomerRefund { get; set; }
        public decimal TotalReturnsAfterSettlement { get; set; }
    }

    public class CalculateTotals_Model
    {
        /// <summary>
        /// BankId is nullable here, unlike the int MerchantRefId of the merchant-side model.
        /// </summary>
        public int? BankId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string OrderId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantMobileNumber { get; set; }
        public int? TransactionType { get; set; }
        public int? Platform { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    public class ExportToCSV_Model
    {
        public int? BankId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string OrderId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantMobileNumber { get; set; }
        public int? TransactionType { get; set; }
        public int? Platform { get; set; }
    }

    /// <summary>The settlement legs of a transaction (table Legs, minor units), here in major units; Total is their sum.</summary>
    public class Legs
    {
        public long TransactionId { get; set; }
        /// <summary>
        /// Total is the sum of the four legs: with 20.00 delivery, 75.00 merchant, 3.00 fees and
        /// 2.00 commission, Total is 100.00.
        /// </summary>
        public decimal Total { get; set; }
        public decimal LogisticPartnerSettlement { get; set; }
        public decimal MerchantSettlement { get; set; }
        public decimal LogisticFees { get; set; }
        public decimal MarketplaceCommission { get; set; }
    }

    /// <summary>A request a transaction sent to a host and the host's response (view RequestAndResponce, times as the communication log keeps them).</summary>
    public class RequestAndResponce
    {
        public long Id { get; set; }
        public long TransactionId { get; set; }
        public string HostName { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// The times are kept as text, as in CommunicationLog, so they need parsing before any date
        /// arithmetic.
        /// </summary>
        public string RequestDateTime { get; set; }
        public string ResponseDateTime { get; set; }
    }
}
