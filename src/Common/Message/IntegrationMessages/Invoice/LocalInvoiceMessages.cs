using System;
using System.Collections.Generic;

namespace Common.Message.IntegrationMessages.Invoice
{
    /// <summary>An invoice of a biller's customer, looked up by its number; IsLocalInvoice asks for the merchant's own invoices.</summary>
    public class FetchInvoiceExReq : ExternalRequestBase
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string BillerId { get; set; }
        public string InvoiceNumber { get; set; }
        public bool IsLocalInvoice { get; set; }
    }

    public class FetchInvoiceExRes : InvoiceCloudResBase
    {
        public string AccountName { get; set; }
        public string Reference1 { get; set; }
        public string AccountEmail { get; set; }
        public string AccountMobileNumber { get; set; }
        public List<InvoiceData> Invoices { get; set; }
    }

    public class InvoiceData
    {
        public string InvoiceNo { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public int CurrencyCode { get; set; }
        public DateTime? IssueDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool AllowPartialPayment { get; set; }
        public bool IsPaid { get; set; }
    }

    /// <summary>Asks the invoice cloud to send the merchant an OTP for taking this cash amount.</summary>
    public class GenerateMerchantCashOTPExReq : ExternalRequestBase
    {
        public long MerchantId { get; set; }
        public decimal Amount { get; set; }
    }

    public class GenerateMerchantCashOTPExRes : InvoiceCloudResBase
    {
    }
}
