/*
 * Messages exchanged with the invoice cloud: a biller catalogue inquiry, an invoice fetch for one
 * payment service, a payment notification and a merchant balance query. Requests derive from
 * ExternalRequestBase and responses from InvoiceCloudResBase. The catalogue groups BillerExData
 * under CategoryExData and lists PaymentExData separately, linked to billers by BillerId. The
 * FieldExData shape is reused for a service's fields in the catalogue, in the fetch request and
 * for each paid service in a notification.
 */
using Common.Constants;
using System;
using System.Collections.Generic;

namespace Common.Message.IntegrationMessages.Invoice
{
    public class BillersInqExReq : ExternalRequestBase
    {
        /// <summary>
        /// An int, matched by the int Version of BillersInqExRes.
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// MerchantId and TerminalId are strings in these invoice requests, but long in
        /// GetMerchantInvoiceBalanceExReq.
        /// </summary>
        public string MerchantId { get; set; }
        public bool GetCashOutServices { get; set; }
        public string TerminalId { get; set; }
    }

    /// <summary>Version is the cloud's biller catalogue version; Payments are the services open to the merchant.</summary>
    public class BillersInqExRes : InvoiceCloudResBase
    {
        public string ErrorTicket { get; set; }
        public int Version { get; set; }
        public List<CategoryExData> Categories { get; set; }
        /// <summary>
        /// Each service points to its biller through an int BillerId, while FetchInvoiceExReq
        /// carries BillerId as a string.
        /// </summary>
        public List<PaymentExData> Payments { get; set; }
        public bool AllowMultiService { get; set; }
        public bool IsCashOutServices { get; set; }
        public List<string> GlobalCountries { get; set; }
        public string DefaultCountry { get; set; }
    }

    public class CategoryExData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<BillerExData> Billers { get; set; }
    }

    public class BillerExData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
    }

    /// <summary>A payment service of a biller and the fields a customer is asked for.</summary>
    public class PaymentExData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int BillerId { get; set; }
        public bool IsCashOut { get; set; }
        public List<FieldExData> Fields { get; set; }
    }

    public class FieldExData
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string FieldName { get; set; }
    }

    public class FetchInvoiceExReq : ExternalRequestBase
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// An int, the same type as PaymentExData.Id.
        /// </summary>
        public int ServiceId { get; set; }
        /// <summary>
        /// CurrentPage and PageSize are plain ints, paired with the int TotalCount in the response;
        /// for example, 45 invoices at PageSize 20 span 3 pages.
        /// </summary>
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public List<FieldExData> Fields { get; set; }
        public string BillerId { get; set; }
        public string InvoiceNumber { get; set; }
        public bool IsLocalInvoice { get; set; }
    }

    public class FetchInvoiceExRes : InvoiceCloudResBase
    {
        public string ErrorTicket { get; set; }
        public string AccountName { get; set; }
        public decimal AggregatorCommission { get; set; }
        public string AccountDisplayInfo { get; set; }
        public int TotalCount { get; set; }
        public string Reference1 { get; set; }
        public string AccountEmail { get; set; }
        public string AccountMobileNumber { get; set; }
        public List<InvoiceExData> Invoices { get; set; }
    }

    /// <summary>An unpaid invoice; Amount is what is left to pay of InvoiceAmount plus InvoiceFees.</summary>
    public class InvoiceExData
    {
        public decimal Amount { get; set; }
        public string InvoiceNo { get; set; }
        public bool AllowPartialPayment { get; set; }
        public string DisplayInfo { get; set; }
        public string Title { get; set; }
        public string ValidationMsg { get; set; }
        public decimal InvoiceFees { get; set; }
        public decimal InvoiceAmount { get; set; }
        /// <summary>
        /// Both dates are nullable, so an invoice can arrive with no due date or issue date.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? IssueDate { get; set; }
        /// <summary>
        /// The currency travels both as text and as an int code.
        /// </summary>
        public string Currency { get; set; }
        public int CurrencyCode { get; set; }
        public bool IsPaid { get; set; }
    }

    public class ServiceExData
    {
        public int Id { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Each paid service carries its own Amount and its field list as FieldExData.
        /// </summary>
        public List<FieldExData> Fileds { get; set; }
    }

    public class NotifyInvoiceExReq : ExternalRequestBase
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// One decimal Amount for the whole notification, separate from the Amount of each service.
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// An InvoicePaymentMethod value from Common.Constants; CheqNum is a plain string beside
        /// it.
        /// </summary>
        public InvoicePaymentMethod PaymentMethod { get; set; }
        public string InvoiceNumber { get; set; }
        public string CheqNum { get; set; }
        public string ReceiptNo { get; set; }
        public string TransactionRefNo { get; set; }
        public List<ServiceExData> Services { get; set; }
    }

    /// <summary>SMSReceipt is the receipt text the cloud writes for the customer.</summary>
    public class NotifyInvoiceExRes : InvoiceCloudResBase
    {
        public string ErrorTicket { get; set; }
        public string DisplayInfo { get; set; }
        /// <summary>
        /// InvoiceAmount, InvoiceFees and InvoiceTotalAmount are separate decimals, and nothing in
        /// this shape computes one from the others.
        /// </summary>
        public decimal InvoiceAmount { get; set; }
        public decimal InvoiceFees { get; set; }
        public decimal InvoiceTotalAmount { get; set; }
        public string ReferenceNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public string ExtraInformation { get; set; }
        public string SMSReceipt { get; set; }
    }

    public class GetMerchantInvoiceBalanceExReq : ExternalRequestBase
    {
        /// <summary>
        /// Typed long, unlike the string ids of the other invoice requests.
        /// </summary>
        public long MerchantId { get; set; }
        public long TerminalId { get; set; }
    }

    public class GetMerchantInvoiceBalanceExRes : InvoiceCloudResBase
    {
        public string DisplayInfo { get; set; }
        /// <summary>
        /// Balance, credit limit and credit due are three independent decimals.
        /// </summary>
        public decimal AvailableBalance { get; set; }
        public decimal AvaliableCreditLimit { get; set; }
        public decimal CreditDue { get; set; }
    }
}
