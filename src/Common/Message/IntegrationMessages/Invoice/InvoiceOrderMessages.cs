/*
 * Declares requests and replies for invoice-cloud orders. They cover creating an order, reading
 * its details and status, cancelling, confirming, paying on delivery, fetching a terminal's last
 * order, searching orders and their payments, and sending and checking a mobile OTP. Every request
 * derives from ExternalRequestBase and every reply from InvoiceCloudResBase, so all replies share
 * Success and Message. Order ids change form between messages, a long in some and a string in
 * others. Dates are strings in the order messages but DateTime in the search messages.
 */
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using System;
using System.Collections.Generic;

namespace Common.Message.IntegrationMessages.Invoice
{
    /// <summary>The reply of every invoice-cloud call: whether it succeeded and, if not, why.</summary>
    public class InvoiceCloudResBase : ExternalResponseBase
    {
        /// <summary>
        /// Success starts false, so a reply that never sets it reads as failed.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class InitiateOrderExternalReq : ExternalRequestBase
    {
        /// <summary>
        /// MerchantId and TerminalId are decimals here but strings in OrderDetailsInqExternalRes,
        /// so a round trip through both needs conversion.
        /// </summary>
        public decimal MerchantId { get; set; }
        public string MerchantName { get; set; }
        public decimal TerminalId { get; set; }
        public string TerminalPublicKey { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string BillerRefNumber { get; set; }
        public string CallBackURL { get; set; }
        /// <summary>
        /// ExpiryDateTime, PreferredDate and TxnDateTime are strings with no format fixed by this
        /// type.
        /// </summary>
        public string ExpiryDateTime { get; set; }
        public int NotificationMethod { get; set; }
        public string NotificationValue { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        public int PaymentMethod { get; set; }
        public int MaxNumberOfPayment { get; set; }
        /// <summary>
        /// This is an int? here, while CancelPaymentOrderExReq uses the OrderPaymentStatus enum.
        /// </summary>
        public int? OrderPaymentStatus { get; set; }
        public string Description { get; set; }
        public bool IsCubeRequest { get; set; }
        /// <summary>
        /// The payment-route flags are independent bools that default to false; nothing here stops
        /// more than one being set.
        /// </summary>
        public bool IsCard { get; set; }
        public bool IsmVisa { get; set; }
        public bool IsTahweel { get; set; }
        public bool IsFromQRLink { get; set; }
        public string BankURL { get; set; }
        public string MerchantPayLinkUrl { get; set; }
        public string TxnDateTime { get; set; }
        /// <summary>
        /// TxnDateTime travels next to hmac here and in OrderStatusInqExReq, the two requests that
        /// carry one.
        /// </summary>
        public string hmac { get; set; }
    }

    public class InitiateOrderExternalRes : InvoiceCloudResBase
    {
        public long OrderId { get; set; }
        public string OrderURL { get; set; }
        /// <summary>
        /// The order comes back as a long OrderId and a string OrderRefId; later requests name
        /// orders by a long in some places and by a string in others.
        /// </summary>
        public string OrderRefId { get; set; }
        public string ISOQR { get; set; }
    }

    public class OrderDetailsInqExternalReq : ExternalRequestBase
    {
        /// <summary>
        /// POID is a string, and PaymentMethodFromLightBox is nullable so it can be left out.
        /// </summary>
        public string POID { get; set; }
        public string YallaCode { get; set; }
        public string VisitorDomain { get; set; }
        public int? PaymentMethodFromLightBox { get; set; }
    }

    public class OrderDetailsInqExternalRes : InvoiceCloudResBase
    {
        public long Id { get; set; }
        public string OrderStatus { get; set; }
        public bool IsPaid { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string TerminalId { get; set; }
        public string TerminalPublicKey { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string BillerRefNumber { get; set; }
        public string CallBackURL { get; set; }
        public int NotificationMethod { get; set; }
        public string NotificationValue { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        public int PaymentMethod { get; set; }
        public int MaxNumberOfPayment { get; set; }
        public string ExpiryDateTime { get; set; }
        public string CreationTime { get; set; }
        public string Description { get; set; }
        public string YallaCode { get; set; }
    }

    public class OrderStatusInqExReq : ExternalRequestBase
    {
        public long OrderId { get; set; }
        public string TxnDateTime { get; set; }
        public string hmac { get; set; }
    }

    public class OrderStatusInqExRes : InvoiceCloudResBase
    {
        public string OrderStatus { get; set; }
        /// <summary>
        /// The status is given both as text and as an int code; the code reads 0 when unset.
        /// </summary>
        public int OrderStatusCode { get; set; }
        public string TransactionRefNo { get; set; }
        public string BraroNiaTxnSource { get; set; }
    }

    public class CancelPaymentOrderExReq : ExternalRequestBase
    {
        public long OrderId { get; set; }
        public OrderPaymentStatus Status { get; set; }
    }

    public class CancelPaymentOrderExRes : InvoiceCloudResBase
    {
    }

    public class ConfirmPaymentOrderExternalReq : ExternalRequestBase
    {
        /// <summary>
        /// OrderId is a string here, while the status and cancel requests take a long.
        /// </summary>
        public string OrderId { get; set; }
        public string PaymentRefNumber { get; set; }
        public string BraroNiaTxnSource { get; set; }
        public string MerchantEmail { get; set; }
    }

    public class ConfirmPaymentOrderExternalRes : InvoiceCloudResBase
    {
    }

    public class GetLastOrderExReq : ExternalRequestBase
    {
        /// <summary>
        /// TerminalId is a long here but a decimal in InitiateOrderExternalReq.
        /// </summary>
        public long TerminalId { get; set; }
    }

    public class GetLastOrderExRes : InvoiceCloudResBase
    {
        public long OrderId { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string BillerRefNumber { get; set; }
        public string PayerName { get; set; }
        public string TxnDateTime { get; set; }
    }

    public class OrdersSearchExReq : ExternalRequestBase
    {
        public decimal MerchantId { get; set; }
        /// <summary>
        /// MerchantId is a plain decimal while the other filters are nullable; PageSize and
        /// CurrentPage read 0 when unset, and SortCol and SortDir are free text.
        /// </summary>
        public long? TerminalId { get; set; }
        public DateTime? InsertionDateFrom { get; set; }
        public DateTime? InsertionDateTo { get; set; }
        public int? PaymentStatus { get; set; }
        public string MerchantReference { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        public string SortCol { get; set; }
        public string SortDir { get; set; }
    }

    public class OrdersSearchExRes : InvoiceCloudResBase
    {
        /// <summary>
        /// Counts and amounts are given per group (paid, partially paid and due) beside the overall
        /// TotalCount; nothing here makes the groups sum to it.
        /// </summary>
        public int TotalCount { get; set; }
        public int TotalPaidCount { get; set; }
        public decimal TotalPaidAmount { get; set; }
        public int TotalPartiallyPaidCount { get; set; }
        public decimal TotalPartiallyPaidAmount { get; set; }
        public int TotalDueCount { get; set; }
        public decimal TotalDueAmount { get; set; }
        public List<PaymentOrderSearchModel> OrdersList { get; set; }
    }

    public class PaymentOrderSearchModel
    {
        public long Id { get; set; }
        public string OrderKey { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Keeps the raw decimal and a formatted string side by side, so the two can disagree if
        /// only one is changed.
        /// </summary>
        public string FormatedAmount { get; set; }
        public int Currency { get; set; }
        public string BillerRefNumber { get; set; }
        public string PayerName { get; set; }
        public int PaymentMethod { get; set; }
        public long TerminalId { get; set; }
        public string OrderStatus { get; set; }
        public int MaxNumberOfPayment { get; set; }
        public int NumberOfPayment { get; set; }
        public DateTime InsertionDateTime { get; set; }
        /// <summary>
        /// DateTimeFirstlyOpened is nullable while InsertionDateTime is not.
        /// </summary>
        public DateTime? DateTimeFirstlyOpened { get; set; }
    }

    public class OrderPaymentsSearchExReq : ExternalRequestBase
    {
        public decimal MerchantId { get; set; }
        /// <summary>
        /// TerminalId is a plain long here, while OrderId and the date range are nullable filters.
        /// </summary>
        public long TerminalId { get; set; }
        public long? OrderId { get; set; }
        public DateTime? PaymentDateFrom { get; set; }
        public DateTime? PaymentDateTo { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
    }

    public class OrderPaymentsSearchExRes : InvoiceCloudResBase
    {
        public int TotalCount { get; set; }
        public decimal TotalAmount { get; set; }
        public List<OrderPaymentModel> PaymentsList { get; set; }
    }

    public class PayOnDeliveryExternalRequest : ExternalRequestBase
    {
        public string OrderId { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        public string NotificationValue { get; set; }
    }

    public class PayOnDeliveryExternalResponse : InvoiceCloudResBase
    {
        /// <summary>
        /// Returns a numeric Id although the request named the order by a string OrderId.
        /// </summary>
        public long Id { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
    }

    public class SendMobilePayOTPExternalReq : ExternalRequestBase
    {
        public string POID { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string MerchantName { get; set; }
        public string MobileNumber { get; set; }
    }

    public class SendMobilePayOTPExternalRes : InvoiceCloudResBase
    {
        /// <summary>
        /// The long Id returned here matches the Id that CheckMobilePayOTPExternalReq carries,
        /// together with the same POID and MobileNumber and the OTP.
        /// </summary>
        public long Id { get; set; }
    }

    public class CheckMobilePayOTPExternalReq : ExternalRequestBase
    {
        public long Id { get; set; }
        public string POID { get; set; }
        public string MobileNumber { get; set; }
        public string OTP { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base reply, so the outcome of the OTP check is only Success and Message.
    /// </summary>
    public class CheckMobilePayOTPExternalRes : InvoiceCloudResBase
    {
    }
}
