/*
 * Holds request and reply pairs of card operations: a reservation against a merchant's shadow
 * balance, and the two steps of a 3-D Secure check. Check3DSReq goes first, and its reply gives
 * the ACS address, PaReq and MD for the browser. The PaRes that the ACS returns is then sent in
 * Process3DSReq, whose reply carries the ECI, the authentication token and the XID. Every reply
 * derives from ResponseBase.
 */
namespace Common.Message.CubeMessages
{
    /// <summary>A reservation (TrxnAction 1) of an amount against the merchant's shadow balance.</summary>
    public class ShadowBalanceReq
    {
        public decimal TrxnAmount { get; set; }
        public int MerchantRefId { get; set; }
        public int MethodId { get; set; }
        public int TrxnAction { get; set; }
        public int CurrencyId { get; set; }
        /// <summary>
        /// Nullable, unlike MerchantRefId, so a reservation may name no bank.
        /// </summary>
        public int? BankId { get; set; }
        public string SessionId { get; set; }
        public string RetRef { get; set; }
    }

    public class ShadowBalanceRes : ResponseBase
    {
        /// <summary>
        /// The result of the reservation. It sits beside the status fields inherited from
        /// ResponseBase.
        /// </summary>
        public bool IsValid { get; set; }
    }

    public class Check3DSReq
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string PAN { get; set; }
        public string Expiry { get; set; }
        public string ResponseUrl { get; set; }
        public decimal TotalAmount { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string MD { get; set; }
        public int CurrencyCodeTrxn { get; set; }
        /// <summary>
        /// Both 3-D Secure requests carry a SecureHash with a DateTimeLocalTrxn, and neither
        /// derives from a request base.
        /// </summary>
        public string SecureHash { get; set; }
        public string OrderId { get; set; }
    }

    /// <summary>Where the browser goes for the cardholder's authentication (AcsUrl, with PaReq and MD) and comes back to (TermUrl).</summary>
    public class Check3DSRes : ResponseBase
    {
        public string TermUrl { get; set; }
        public string AcsUrl { get; set; }
        public string PaReq { get; set; }
        public string MD { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class Process3DSReq
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// An int here, while the PayLink 3-D Secure messages use the ThreeDSGatewayType enum.
        /// </summary>
        public int GatewayId { get; set; }
        /// <summary>
        /// The PaRes returned by the ACS after the cardholder authenticates at Check3DSRes.AcsUrl.
        /// </summary>
        public string PaRes { get; set; }
        public string ThreeDSId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class Process3DSRes : ResponseBase
    {
        public string AcsEci { get; set; }
        public string AuthenticationToken { get; set; }
        public string Xid { get; set; }
        public string VeResEnrolled { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
