/*
 * Holds PayLink request and reply pairs for card payments: balance inquiry, sale or authorisation,
 * capture, void of an authorisation, and a 3-D Secure flow. Requests derive from
 * PayLinkRequestBase and replies from PayLinkResponseBase. CaptureReq carries the SystemReference
 * and NetworkReference that PayByCardRes returns. The 3-D Secure flow runs
 * Compose3DSTransactionReq, then a browser post to the returned PaymentServerURL, then
 * Process3DSTransactionReq with the gateway's response data. Fetch3DTransactionReq reads a
 * transaction back by its token.
 */
using Common.Constants;
using Common.Message.IntegrationMessages.ThreeDSServer;

namespace Common.Message.CubeMessages.PayLink
{
    public class BalanceInqReq : PayLinkRequestBase
    {
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        /// <summary>
        /// A string here, whereas PayByCardReq and Compose3DSTransactionReq take the currency as an
        /// int CurrencyCodeTrxn.
        /// </summary>
        public string CurrencyCode { get; set; }
    }

    public class BalanceInqRes : PayLinkResponseBase
    {
        public decimal Amount { get; set; }
    }

    /// <summary>A card sale (or, with AuthorizeOnly, an authorisation to capture later); amounts are in major units.</summary>
    public class PayByCardReq : PayLinkRequestBase
    {
        public decimal AmountTrxn { get; set; }
        public int CurrencyCodeTrxn { get; set; }
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        public string cvv2 { get; set; }
        public string CardHolderName { get; set; }
        public string MerchantReference { get; set; }
        /// <summary>
        /// When true, the payment is an authorisation only. It is later completed by a CaptureReq
        /// or cancelled by a VoidAuthTransactionReq.
        /// </summary>
        public bool AuthorizeOnly { get; set; }
        public string ReturnURL { get; set; }
        /// <summary>
        /// C# identifiers cannot begin with a digit, hence the leading underscore.
        /// Fetch3DTransactionRes has a property of the same name.
        /// </summary>
        public string _3dHostCardinalJSUrl { get; set; }
    }

    public class PayByCardRes : PayLinkResponseBase
    {
        /// <summary>
        /// SystemReference and NetworkReference are the two fields that CaptureReq sends back to
        /// name this payment.
        /// </summary>
        public string SystemReference { get; set; }
        public string NetworkReference { get; set; }
        public string AuthCode { get; set; }
        public string ReceiptNumber { get; set; }
        public string ActionCode { get; set; }
        public string ThreeDSTransactionToken { get; set; }
    }

    public class CaptureReq : PayLinkRequestBase
    {
        public string SystemReference { get; set; }
        public string NetworkReference { get; set; }
        public decimal AmountTrxn { get; set; }
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        public string cvv2 { get; set; }
        /// <summary>
        /// IsNotify and NotifyOrderPayment are separate flags. MobileNo and email are the contacts
        /// that go with them, and either may be null.
        /// </summary>
        public bool IsNotify { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNo { get; set; }
        public bool NotifyOrderPayment { get; set; }
        public string email { get; set; }
    }

    public class CaptureRes : PayLinkResponseBase
    {
        public string ExternalTxnId { get; set; }
        public string AuthCode { get; set; }
        public string ReceiptNumber { get; set; }
        public string MerchantReference { get; set; }
        public string NetworkReference { get; set; }
        public string SystemReference { get; set; }
        public string ActionCode { get; set; }
    }

    public class VoidAuthTransactionReq : PayLinkRequestBase
    {
        /// <summary>
        /// A void names the authorisation by TransactionId and NetworkReference, not by the
        /// SystemReference used in a capture.
        /// </summary>
        public string TransactionId { get; set; }
        public string NetworkReference { get; set; }
    }

    public class VoidAuthTransactionRes : PayLinkResponseBase
    {
        public string ExternalTxnId { get; set; }
    }

    public class Compose3DSTransactionReq : PayLinkRequestBase
    {
        public decimal AmountTrxn { get; set; }
        public int CurrencyCodeTrxn { get; set; }
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        /// <summary>
        /// Spelled CVV2 here but cvv2 on PayByCardReq and CaptureReq. Code that copies card data
        /// between these types must map the names by hand.
        /// </summary>
        public string CVV2 { get; set; }
        public string SessionId { get; set; }
        public string MerchantReference { get; set; }
        public string OrderId { get; set; }
        public string ReturnURL { get; set; }
    }

    /// <summary>The fields the browser posts to PaymentServerURL.</summary>
    public class Compose3DSTransactionRes : PayLinkResponseBase
    {
        public string PaymentServerURL { get; set; }
        /// <summary>
        /// A decimal in major units, while the other fields the browser posts are strings.
        /// </summary>
        public decimal Amount { get; set; }
        public string CardExp { get; set; }
        public string CardNum { get; set; }
        public string CardSecurityCode { get; set; }
        public string Currency { get; set; }
        public string MerchTxnRef { get; set; }
        public string OrderInfo { get; set; }
        public string ReturnURL { get; set; }
        public string AccessCode { get; set; }
        public string MerchantName { get; set; }
        public string SecureHash { get; set; }
        public string SecureHashType { get; set; }
        /// <summary>
        /// Process3DSTransactionReq has a GatewayType of the same enum, to go with the
        /// ThreeDSResponseData of the next step.
        /// </summary>
        public ThreeDSGatewayType GatewayType { get; set; }
        public string Command { get; set; }
        public string CardType { get; set; }
        public string Gateway { get; set; }
        public string MerchantAccount { get; set; }
        public string Version { get; set; }
    }

    public class Process3DSTransactionReq : PayLinkRequestBase
    {
        /// <summary>
        /// The raw data the 3-D Secure gateway returned to the browser, passed on as one string.
        /// </summary>
        public string ThreeDSResponseData { get; set; }
        public ThreeDSGatewayType GatewayType { get; set; }
        public string ThreeDSId { get; set; }
    }

    public class Process3DSTransactionRes : PayLinkResponseBase
    {
        /// <summary>
        /// Holds the same kinds of result as Process3DSRes (ECI, token, XID, enrolment, status)
        /// under other names, plus VerType.
        /// </summary>
        public string ThreeDSECI { get; set; }
        public string VerToken { get; set; }
        public string ThreeDSXID { get; set; }
        public string ThreeDSenrolled { get; set; }
        public string ThreeDSstatus { get; set; }
        public string VerType { get; set; }
    }

    public class Fetch3DTransactionReq : PayLinkRequestBase
    {
        /// <summary>
        /// PayByCardRes returns a ThreeDSTransactionToken, and this request takes a
        /// TransactionToken.
        /// </summary>
        public string TransactionToken { get; set; }
    }

    public class Fetch3DTransactionRes : PayLinkResponseBase
    {
        /// <summary>
        /// Holds the stored 3-D Secure transaction together with the card number, CVV and expiry
        /// date, all as strings.
        /// </summary>
        public ThreeDSTrxn ThreeDSTrxn { get; set; }
        public string IsoCurrency { get; set; }
        public string CardHolderName { get; set; }
        public string CardNumber { get; set; }
        public string CVV { get; set; }
        public string ExpDate { get; set; }
        public string _3dHostCardinalJSUrl { get; set; }
    }
}
