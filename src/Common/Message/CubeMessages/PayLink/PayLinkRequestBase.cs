namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>The fields every PayLink request carries; MerchantId, TerminalId, DateTimeLocalTrxn and
    /// SecureHash sign a request that comes without an Authorization header.</summary>
    public class PayLinkRequestBase
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class PayLinkResponseBase
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
