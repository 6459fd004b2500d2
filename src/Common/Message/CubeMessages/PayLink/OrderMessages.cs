/*
 * Request and response pairs for payment-link orders: creating an order, reading its details or
 * status, cancelling it, confirming a payment, checking open orders, searching orders and their
 * payments, pay on delivery, paying with a Yalla code, and the mobile-pay OTP exchange. Each
 * request derives from PayLinkRequestBase and each response from PayLinkResponseBase, so shared
 * fields sit in those bases and these classes add only their own. The types hold data only and
 * check nothing, so every rule on their values lies with the code that fills or reads them. The
 * OTP pair links by NotificationId: the send response returns it and the check request sends it
 * back with the code.
 */
using System;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>
    /// Input for creating an order; InitiateOrderRes answers it with the new order's id, URL,
    /// reference and ISOQR text.
    /// </summary>
    public class InitiateOrderReq : PayLinkRequestBase
    {
        public int Currency { get; set; }
        /// <summary>
        /// Amount is a decimal while AmountTrxn is a long, so only Amount can hold fractions;
        /// nothing here ties the two together or checks that they agree.
        /// </summary>
        public decimal Amount { get; set; }
        public long AmountTrxn { get; set; }
        public string MerchantReference { get; set; }
        public string BillerRefNumber { get; set; }
        public int PaymentMethod { get; set; }
        public int MaxNumberOfPayment { get; set; }
        /// <summary>
        /// ExpiryDateTime and PreferredDate are plain strings with no format fixed here, so the
        /// code that parses them decides what it accepts.
        /// </summary>
        public string ExpiryDateTime { get; set; }
        public string CallBackUrl { get; set; }
        public int NotificationMethod { get; set; }
        public string NotificationValue { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        /// <summary>
        /// Nullable, so an unset status reads as null and not as status 0.
        /// </summary>
        public int? OrderPaymentStatus { get; set; }
        public string Message { get; set; }
        public bool IsFromQRLink { get; set; }
    }

    public class InitiateOrderRes : PayLinkResponseBase
    {
        public long OrderId { get; set; }
        public string OrderURL { get; set; }
        public string OrderRefId { get; set; }
        public string ISOQR { get; set; }
    }

    /// <summary>An order asked for by its POID (FetchOrderDetailsService) or its Yalla code (GetYallaOrderDetailsService).</summary>
    public class OrderDetailsInqReq : PayLinkRequestBase
    {
        public string POID { get; set; }
        public int ClientId { get; set; }
        public string VisitorDomain { get; set; }
        /// <summary>
        /// Nullable: null means the lightbox sent no payment method, which is not the same as
        /// method 0.
        /// </summary>
        public int? PaymentMethodFromLightBox { get; set; }
        public string YallaCode { get; set; }
    }

    /// <summary>
    /// Answer to OrderDetailsInqReq: the order's own fields, the merchant's and terminal's details,
    /// and flags for which payment options are open on this order.
    /// </summary>
    public class OrderDetailsInqRes : PayLinkResponseBase
    {
        public string OrderStatus { get; set; }
        public long Id { get; set; }
        public decimal Amount { get; set; }
        public string BillerRefNumber { get; set; }
        public string CallBackURL { get; set; }
        public int Currency { get; set; }
        public bool IsPaid { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantAddress { get; set; }
        public string MerchantLogo { get; set; }
        public int NotificationMethod { get; set; }
        public string NotificationValue { get; set; }
        public string PayerName { get; set; }
        public int PaymentMethod { get; set; }
        public string TerminalId { get; set; }
        public string TerminalPublicKey { get; set; }
        public bool Is3DS { get; set; }
        public int MaxNumberOfPayment { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        public bool YallaPay { get; set; }
        public bool IsBenefit { get; set; }
        public bool IsPayOnDelivery { get; set; }
        public string ExpiryDateTime { get; set; }
        public string CreationTime { get; set; }
        public string Description { get; set; }
        public string YallaCode { get; set; }
        public bool ForceSendEmailToConsumer { get; set; }
        /// <summary>
        /// A list property with no initializer, so it is null until the filling code sets it;
        /// readers should check for null before iterating.
        /// </summary>
        public List<string> InstallmentBinList { get; set; }
        public bool IsPresentment { get; set; }
        public string DownloadFilePath { get; set; }
        public string DownloadFileName { get; set; }
        public string DownloadFileDescription { get; set; }
        public bool IsmVisa { get; set; }
        public bool IsTahweel { get; set; }
        public string TermsAndConditions { get; set; }
        public bool TermsAndConditionsEnabled { get; set; }
    }

    public class GetOrderStatusReq : PayLinkRequestBase
    {
        /// <summary>
        /// OrderId is a string here but a long in CancelOrderReq and InitiateOrderRes, so callers
        /// convert between the two forms.
        /// </summary>
        public string OrderId { get; set; }
    }

    public class GetOrderStatusRes : PayLinkResponseBase
    {
        public string OrderStatus { get; set; }
        public string OrderStatusCode { get; set; }
        public string TransactionRefNo { get; set; }
        public string NetworkReference { get; set; }
        public string BraroNiaTxnSource { get; set; }
        public string PaidThrough { get; set; }
    }

    public class CancelOrderReq : PayLinkRequestBase
    {
        public long OrderId { get; set; }
    }

    /// <summary>
    /// Has no members, so the outcome of a cancel comes back only through the fields of
    /// PayLinkResponseBase.
    /// </summary>
    public class CancelOrderRes : PayLinkResponseBase
    {
    }

    /// <summary>
    /// Carries a payment's reference and source for an order; the same two fields appear on each
    /// OrderPaymentModel row that a payment search returns.
    /// </summary>
    public class ConfirmPaymentOrderReq : PayLinkRequestBase
    {
        public string OrderId { get; set; }
        public string PaymentRefNumber { get; set; }
        public string BraroNiaTxnSource { get; set; }
    }

    /// <summary>
    /// Empty, like CancelOrderRes: success or failure travels only in PayLinkResponseBase.
    /// </summary>
    public class ConfirmPaymentOrderRes : PayLinkResponseBase
    {
    }

    /// <summary>
    /// Adds no fields, so everything this request carries comes from PayLinkRequestBase.
    /// </summary>
    public class CheckOpenOrdersReq : PayLinkRequestBase
    {
    }

    /// <summary>
    /// Describes one order through single fields, not a list, so it can report at most one open
    /// order per call.
    /// </summary>
    public class CheckOpenOrdersRes : PayLinkResponseBase
    {
        /// <summary>
        /// AmountTrxn is a decimal here, unlike the long AmountTrxn of InitiateOrderReq.
        /// </summary>
        public decimal AmountTrxn { get; set; }
        public string MerchantReference { get; set; }
        public int Currency { get; set; }
        public long OrderId { get; set; }
        public string PayerName { get; set; }
        public string CreationDateTime { get; set; }
    }

    public class SearchOrdersReq : PayLinkRequestBase
    {
        /// <summary>
        /// Both bounds are nullable, so either end of the insertion range can be left unset.
        /// </summary>
        public DateTime? InsertionDateTimeFrom { get; set; }
        public DateTime? InsertionDateTimeTo { get; set; }
        public int? PaymentStatus { get; set; }
        /// <summary>
        /// PageSize and CurrentPage are plain ints, so an unset value arrives as 0 and the search
        /// code decides what 0 means.
        /// </summary>
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        public string SortCol { get; set; }
        public string SortDir { get; set; }
        public string MerchantReference { get; set; }
        public bool IncludeAll { get; set; }
    }

    /// <summary>
    /// Counts and sums split by paid, partially paid and due orders, with the order rows themselves
    /// in OrdersList.
    /// </summary>
    public class SearchOrdersRes : PayLinkResponseBase
    {
        public int TotalCount { get; set; }
        public int TotalPaidCount { get; set; }
        public decimal TotalPaidAmount { get; set; }
        public int TotalPartiallyPaidCount { get; set; }
        public decimal TotalPartiallyPaidAmount { get; set; }
        public int TotalDueCount { get; set; }
        public decimal TotalDueAmount { get; set; }
        /// <summary>
        /// Null until set, like every list in these messages.
        /// </summary>
        public List<PaymentOrderModel> OrdersList { get; set; }
    }

    /// <summary>
    /// One row of the order search, with its amount both as a decimal and as the FormatedAmount
    /// string, each filled on its own.
    /// </summary>
    public class PaymentOrderModel
    {
        public long Id { get; set; }
        public string OrderKey { get; set; }
        public decimal Amount { get; set; }
        public string FormatedAmount { get; set; }
        public int Currency { get; set; }
        public string BillerRefNumber { get; set; }
        public string PayerName { get; set; }
        public int PaymentMethod { get; set; }
        /// <summary>
        /// TerminalId is a long here but a string in OrderDetailsInqRes.
        /// </summary>
        public long TerminalId { get; set; }
        public string OrderStatus { get; set; }
        public int MaxNumberOfPayment { get; set; }
        public int NumberOfPayment { get; set; }
        public DateTime InsertionDateTime { get; set; }
        public string CreationDate { get; set; }
        /// <summary>
        /// Nullable, unlike InsertionDateTime, so a row can lack this time.
        /// </summary>
        public DateTime? DateTimeFirstlyOpened { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileDescription { get; set; }
    }

    public class SearchOrderPaymentsReq : PayLinkRequestBase
    {
        /// <summary>
        /// Nullable, so a payment search may name no order and rely on the date range and paging
        /// alone.
        /// </summary>
        public long? OrderId { get; set; }
        public DateTime? PaymentDateTimeFrom { get; set; }
        public DateTime? PaymentDateTimeTo { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
    }

    public class SearchOrderPaymentsRes : PayLinkResponseBase
    {
        public int TotalCount { get; set; }
        public decimal TotalAmount { get; set; }
        public List<OrderPaymentModel> PaymentsList { get; set; }
    }

    /// <summary>One payment made against an order.</summary>
    public class OrderPaymentModel
    {
        public long OrderId { get; set; }
        public string BillerRefNumber { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string PaymentRefNumber { get; set; }
        public string BraroNiaTxnSource { get; set; }
        public DateTime PaymentDateTime { get; set; }
    }

    /// <summary>
    /// Pay-on-delivery details for an order named by its string OrderId; the response returns a
    /// long Id with the payer name and address.
    /// </summary>
    public class PayOnDeliveryRequest : PayLinkRequestBase
    {
        public string OrderId { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
        public string PreferredDate { get; set; }
        public string NotificationValue { get; set; }
    }

    public class PayOnDeliveryResponse : PayLinkResponseBase
    {
        public long Id { get; set; }
        public string PayerName { get; set; }
        public string PayerAddress { get; set; }
    }

    /// <summary>
    /// Identifies the order both by OrderId and by YallaCode; nothing here requires one or both.
    /// </summary>
    public class PayYallaCodeOrderReq : PayLinkRequestBase
    {
        public string OrderId { get; set; }
        public string YallaCode { get; set; }
        public string PaymentRefNumber { get; set; }
        public int PaymentMethod { get; set; }
        public decimal Amount { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
    }

    public class PayYallaCodeOrderRes : PayLinkResponseBase
    {
        public string TransNumber { get; set; }
    }

    /// <summary>
    /// First step of the OTP exchange; SendMobilePayOTPRes returns the NotificationId that
    /// CheckMobilePayOTPReq must send back.
    /// </summary>
    public class SendMobilePayOTPReq : PayLinkRequestBase
    {
        public string POID { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string MerchantName { get; set; }
        public string MobileNumber { get; set; }
    }

    public class SendMobilePayOTPRes : PayLinkResponseBase
    {
        public long NotificationId { get; set; }
    }

    /// <summary>
    /// Carries the NotificationId from SendMobilePayOTPRes together with POID, MobileNumber and the
    /// OTP to check.
    /// </summary>
    public class CheckMobilePayOTPReq : PayLinkRequestBase
    {
        public long NotificationId { get; set; }
        public string POID { get; set; }
        public string MobileNumber { get; set; }
        public string OTP { get; set; }
    }

    /// <summary>
    /// Empty, so whether the OTP matched is told only through PayLinkResponseBase.
    /// </summary>
    public class CheckMobilePayOTPRes : PayLinkResponseBase
    {
    }
}
