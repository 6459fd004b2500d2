/*
 * Declares PayLink request and reply pairs for financial transactions. They cover the settlement
 * split of one transaction, its logged requests and responses, and, for merchants and for
 * operations, a totals view with a page of order transactions plus an unpaged CSV export. The
 * Merchant and Operation namespaces reuse the names CalculateTotalsReq and CSVFileReq and their
 * replies, so code importing both must qualify them. Each CSV request repeats the filters of its
 * totals request without the paging fields and gets back a plain list instead of a
 * PaginatedResult.
 */
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using System;
using System.Collections.Generic;

namespace Common.Message.FinancialTransactions
{
    public class GetLegsReq : PayLinkRequestBase
    {
        /// <summary>
        /// Takes the id as a long, but GetLegsRes returns it as a string, so matching the two needs
        /// a conversion.
        /// </summary>
        public long TransactionId { get; set; }
    }

    /// <summary>How a transaction's amount is split at settlement.</summary>
    public class GetLegsRes : PayLinkResponseBase
    {
        public string TransactionId { get; set; }
        public decimal Total { get; set; }
        public decimal LogisticPartnerSettlement { get; set; }
        public decimal MerchantSettlement { get; set; }
        public decimal LogisticFees { get; set; }
        /// <summary>
        /// Total and the four parts are separate decimals; nothing in this type makes the parts add
        /// up to Total.
        /// </summary>
        public decimal MarketplaceCommission { get; set; }
    }

    public class RequestAndResponceReq : PayLinkRequestBase
    {
        public long TransactionId { get; set; }
    }

    public class RequestAndResponceRes : PayLinkResponseBase
    {
        /// <summary>
        /// Holds DbPropertyLayer entities directly rather than a message-specific shape; the list
        /// may be null or empty.
        /// </summary>
        public List<Common.DbPropertyLayer.FinancialTransactions.Operation.RequestAndResponce> RequestsAndResponces { get; set; }
    }
}

namespace Common.Message.FinancialTransactions.Merchant
{
    /// <summary>A merchant's totals and a page of its order transactions; the filters left null are not applied.</summary>
    public class CalculateTotalsReq : PayLinkRequestBase
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? Platform { get; set; }
        public string OrderId { get; set; }
        public int? TransactionType { get; set; }
        public int? TransactionStatus { get; set; }
        /// <summary>
        /// PageSize and PageNumber are plain ints, so an unset request sends 0 for both.
        /// </summary>
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    public class CalculateTotalsRes : PayLinkResponseBase
    {
        public decimal AvailableBalance { get; set; }
        public decimal TotalSales { get; set; }
        public decimal TotalTransfer { get; set; }
        public decimal TotalCustomerRefund { get; set; }
        public decimal PendingMerchantRefunds { get; set; }
        public PaginatedResult<OrderTransactionsDTO> OrderTransactions { get; set; }
    }

    public class CSVFileReq : PayLinkRequestBase
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int? Platform { get; set; }
        public string OrderId { get; set; }
        public int? TransactionType { get; set; }
        public int? TransactionStatus { get; set; }
    }

    public class CSVFileRes : PayLinkResponseBase
    {
        public List<OrderTransactionsDTO> OrderTransactionsRes { get; set; }
    }
}

namespace Common.Message.FinancialTransactions.Operation
{
    /// <summary>The bank's totals and a page of the order transactions of its merchants; the filters left null are not applied.</summary>
    public class CalculateTotalsReq : PayLinkRequestBase
    {
        public int? BankId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string OrderId { get; set; }
        /// <summary>
        /// The operations view filters by merchant name, mobile number and BankId, where the
        /// merchant view filters by TransactionStatus instead.
        /// </summary>
        public string MerchantName { get; set; }
        public string MerchantMobileNumber { get; set; }
        public int? TransactionType { get; set; }
        public int? Platform { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
    }

    public class CalculateTotalsRes : PayLinkResponseBase
    {
        public decimal TotalSales { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal TotalMerchantSettlement { get; set; }
        public decimal TotalCustomerRefund { get; set; }
        public decimal TotalReturnsAfterSettlement { get; set; }
        public PaginatedResult<OrderTransactionsDTO> OrderTransactions { get; set; }
    }

    public class CSVFileReq : PayLinkRequestBase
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

    public class CSVFileRes : PayLinkResponseBase
    {
        public List<OrderTransactionsDTO> OrderTransactionsRes { get; set; }
    }
}
