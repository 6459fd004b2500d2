namespace Common.Message.IntegrationMessages.RENMETECTouchPoints
{
    /// <summary>The bank's merchant at the points host and the PayLink merchant under it.</summary>
    public class SharedReq
    {
        public string merchantId { get; set; }
        public string merchantName { get; set; }
        public string subMerchantId { get; set; }
        public string subMerchantName { get; set; }
    }

    /// <summary>A points payment initiation: the points host checks the card and sends its holder an OTP.</summary>
    public class PaymentInitiationReq : ExternalRequestBase
    {
        public string merchantId { get; set; }
        public string merchantName { get; set; }
        public string subMerchantId { get; set; }
        public string subMerchantName { get; set; }
        public string terminalId { get; set; }
        public int transactionType { get; set; }
        public string cardNumber { get; set; }
        public string cardHolderName { get; set; }
        public string expiryDate { get; set; }
        public long amount { get; set; }
    }

    /// <summary>The points host's reply as it came: ResponseStr is its JSON body.</summary>
    public class SharedRes<T> : ExternalResponseBase
    {
        public string ResponseStr { get; set; }
    }

    public class PaymentInitiationRes
    {
        public string success { get; set; }
        public PaymentInitiationResponse response { get; set; }
    }

    public class PaymentInitiationResponse
    {
        public string errorDesc { get; set; }
        public string otpReferenceNumber { get; set; }
        public string requestId { get; set; }
    }
}
