namespace Common.Message.IntegrationMessages.UPG
{
    /// <summary>A request for the UPG host before the adapter signs it; SecureHash carries the UPG secret key.</summary>
    public class UPGReq
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }
}
