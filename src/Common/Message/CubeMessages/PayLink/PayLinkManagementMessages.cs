/*
 * Messages for merchant-management calls: MoMo Pay registration, BENEFIT payment, local invoice
 * lookup, merchant cash OTP generation, the currency list, the last push order and cash payment.
 * Each pair is a request deriving from PayLinkRequestBase and a response from PayLinkResponseBase,
 * except GetCurrenciesReq, which derives from nothing and so carries none of the base request's
 * fields. The classes hold data only and check nothing, so limits and formats are kept by the code
 * that handles them.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using System;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>MoMo light registration of a mobile number under the calling master merchant.</summary>
    public class MoMoPayRegisterReq : PayLinkRequestBase
    {
        public string MobileNumber { get; set; }
        public string FBToken { get; set; }
        public string CallBackURL { get; set; }
    }

    public class MoMoPayRegisterRes : PayLinkResponseBase
    {
        public string ReferenceNumber { get; set; }
    }

    /// <summary>A BENEFIT payment: AmountTrxn in major units, Currency its numeric code.</summary>
    public class PayByBenefitReq : PayLinkRequestBase
    {
        /// <summary>
        /// Amount and currency travel as strings here, unlike the numeric fields of the other
        /// payment requests, so whatever uses them as numbers has to parse them first.
        /// </summary>
        public string AmountTrxn { get; set; }
        public string Currency { get; set; }
        public string OrderId { get; set; }
        public string MerchantReference { get; set; }
        public string ExtraInfo { get; set; }
    }

    /// <summary>The BENEFIT gateway's answer; Result is the payment page the payer goes to.</summary>
    public class PayByBenefitRes : PayLinkResponseBase
    {
        /// <summary>
        /// All five fields are strings; Exception and ErrorText carry failure text beside Status
        /// and Error, and none of them is parsed here.
        /// </summary>
        public string Status { get; set; }
        public string Error { get; set; }
        public string ErrorText { get; set; }
        public string Result { get; set; }
        public string Exception { get; set; }
    }

    public class GetLocalInvoiceReq : PayLinkRequestBase
    {
        public string BillerId { get; set; }
        public long InvoiceId { get; set; }
    }

    public class GetLocalInvoiceRes : PayLinkResponseBase
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string MerchantName { get; set; }
        public string Address { get; set; }
        public string MerchantLogo { get; set; }
        public string AccountName { get; set; }
        public string AccountReference { get; set; }
        public string AccountEmail { get; set; }
        public string AccountMobileNumber { get; set; }
        public string InvoiceNo { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Currency is a string while CurrencyCode is an int; the two are filled separately and
        /// nothing here keeps them in step.
        /// </summary>
        public string Currency { get; set; }
        public int CurrencyCode { get; set; }
        /// <summary>
        /// Both dates are nullable, so an invoice can come back without an issue or due date.
        /// </summary>
        public DateTime? IssueDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool AllowPartialPayment { get; set; }
        public bool IsPaid { get; set; }
    }

    public class GenerateMerchantCashOTPServiceReq : PayLinkRequestBase
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// OtpType is an enum from Common.Constants; an unset value is the enum's zero member.
        /// </summary>
        public OtpType OtpType { get; set; }
    }

    public class GenerateMerchantCashOTPServiceRes : PayLinkResponseBase
    {
    }

    /// <summary>
    /// Derives from no base class, so it carries no caller fields at all.
    /// </summary>
    public class GetCurrenciesReq
    {
    }

    public class GetCurrenciesRes : PayLinkResponseBase
    {
        /// <summary>
        /// Null until set, so an empty answer may hold null rather than an empty list.
        /// </summary>
        public List<Currency> CurrencyList { get; set; }
    }

    public class LastPushOrderReq : PayLinkRequestBase
    {
    }

    /// <summary>
    /// Same fields as PushOrderDetailsRes, for the most recent push order instead of one named by
    /// id.
    /// </summary>
    public class LastPushOrderRes : PayLinkResponseBase
    {
        public long OrderId { get; set; }
        public decimal AmountTrxn { get; set; }
        public int Currency { get; set; }
        public string MerchantReference { get; set; }
        /// <summary>
        /// TxnType uses PushPaymentOrderEnums.PushOrderTxnType, the same enum as the push order
        /// requests.
        /// </summary>
        public PushPaymentOrderEnums.PushOrderTxnType TxnType { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string OriginalTxnRef { get; set; }
    }

    /// <summary>A cash payment taken by the terminal: AmountTrxn in major units.</summary>
    public class PayByCashReq : PayLinkRequestBase
    {
        public decimal AmountTrxn { get; set; }
        public int CurrencyCodeTrxn { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNo { get; set; }
        /// <summary>
        /// Named in lower case, unlike Email in the other messages, so code that matches names by
        /// case must use this spelling.
        /// </summary>
        public string email { get; set; }
    }

    public class PayByCashRes : PayLinkResponseBase
    {
        public string MerchantReference { get; set; }
        /// <summary>
        /// SystemReference is a long, beside the merchant's own string reference echoed back.
        /// </summary>
        public long SystemReference { get; set; }
    }
}
