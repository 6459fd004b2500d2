/*
 * Handles bill payment through PayLink. BillersInqReq fetches the biller catalogue of categories
 * and payment services. InvoiceInqReq looks up a service's invoices page by page from the
 * customer's field values. PayInvoiceReq pays an invoice or a list of services, each with its own
 * fields. GetMerchantInvoiceBalanceReq reads the merchant's balance and credit. FieldData carries
 * the customer's inputs both in the inquiry and, per service, in ServiceData. The inquiry and
 * payment replies add an InvErrorTicket to the base response fields.
 */
using Common.Constants;
using Common.Message.IntegrationMessages.Invoice;
using System;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>Version is the biller catalogue version the client holds; GetCashOutServices asks for the cash-out services instead of the payments.</summary>
    public class BillersInqReq : PayLinkRequestBase
    {
        public int Version { get; set; }
        public bool GetCashOutServices { get; set; }
    }

    public class BillersInqRes : PayLinkResponseBase
    {
        public string InvErrorTicket { get; set; }
        /// <summary>
        /// The catalogue version this reply holds. It is what BillersInqReq.Version describes on
        /// the client side.
        /// </summary>
        public int Version { get; set; }
        public List<CategoryExData> Categories { get; set; }
        public List<PaymentExData> Payments { get; set; }
        public bool AllowMultiService { get; set; }
        /// <summary>
        /// Tells which list the reply holds, matching the choice made by
        /// BillersInqReq.GetCashOutServices.
        /// </summary>
        public bool IsCashOutServices { get; set; }
        public List<string> GlobalCountries { get; set; }
        public string DefaultCountry { get; set; }
    }

    /// <summary>A field of a biller service, such as the customer's account number.</summary>
    public class FieldData
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
    }

    public class InvoiceInqReq : PayLinkRequestBase
    {
        public int ServiceId { get; set; }
        /// <summary>
        /// CurrentPage and PageSize select a slice of the results. InvoiceInqRes.TotalCount then
        /// gives the full count: for example, 23 invoices at PageSize 10 fill 3 pages.
        /// </summary>
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public List<FieldData> Fields { get; set; }
    }

    public class InvoiceInqRes : PayLinkResponseBase
    {
        public string InvErrorTicket { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// A decimal beside the invoices. It is not folded into any InvoiceDataRec amount here.
        /// </summary>
        public decimal AggregatorCommission { get; set; }
        public string AccountDisplayInfo { get; set; }
        public List<InvoiceDataRec> Invoices { get; set; }
        public int TotalCount { get; set; }
    }

    public class InvoiceDataRec
    {
        public decimal Amount { get; set; }
        public string InvoiceNo { get; set; }
        public bool AllowPartialPayment { get; set; }
        public string DisplayData { get; set; }
        public string Title { get; set; }
        public string ValidationMsg { get; set; }
        /// <summary>
        /// Amount, InvoiceAmount and InvoiceFees are three separate values. No property here
        /// derives one from the others.
        /// </summary>
        public decimal InvoiceFees { get; set; }
        public decimal InvoiceAmount { get; set; }
        /// <summary>
        /// Both dates are nullable, so an invoice may carry neither date.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? IssueDate { get; set; }
    }

    public class ServiceData
    {
        public int Id { get; set; }
        /// <summary>
        /// A per-service amount, used when PayInvoiceReq pays through Services rather than a single
        /// InvoiceNo.
        /// </summary>
        public decimal Amount { get; set; }
        public List<FieldData> Fields { get; set; }
    }

    /// <summary>Pays an invoice; for Cash, MobileNo gets the SMS receipt.</summary>
    public class PayInvoiceReq : PayLinkRequestBase
    {
        public decimal Amount { get; set; }
        public InvoicePaymentMethod PaymentMethod { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// CheqNum, PaymentReference and PaymentTxnId are all optional strings, and which apply
        /// depends on PaymentMethod.
        /// </summary>
        public string CheqNum { get; set; }
        public string PaymentReference { get; set; }
        public string PaymentTxnId { get; set; }
        public List<ServiceData> Services { get; set; }
        public string MobileNo { get; set; }
    }

    public class PayInvoiceRes : PayLinkResponseBase
    {
        public string InvErrorTicket { get; set; }
        public string DisplayData { get; set; }
        public decimal InvoiceAmount { get; set; }
        public decimal InvoiceFees { get; set; }
        /// <summary>
        /// InvoiceTotalAmount is returned beside InvoiceAmount and InvoiceFees. No property here
        /// computes it.
        /// </summary>
        public decimal InvoiceTotalAmount { get; set; }
        public string ReferenceNumber { get; set; }
        public string InvoiceNumber { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so only what PayLinkRequestBase holds is sent.
    /// </summary>
    public class GetMerchantInvoiceBalanceReq : PayLinkRequestBase
    {
    }

    public class GetMerchantInvoiceBalanceRes : PayLinkResponseBase
    {
        public string DisplayInfo { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal AvaliableCreditLimit { get; set; }
        public decimal CreditDue { get; set; }
    }
}
