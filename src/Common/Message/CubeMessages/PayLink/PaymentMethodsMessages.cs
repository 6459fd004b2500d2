namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A loyalty-points redemption by card; AmountTrxn and TipAmount are in minor units.</summary>
    public class GenerateOTPForPointReq : PayLinkRequestBase
    {
        public string PAN { get; set; }
        public string CardHolderName { get; set; }
        public string DateExpiration { get; set; }
        public string AmountTrxn { get; set; }
        public string TipAmount { get; set; }
    }

    public class GenerateOTPForPointRes : PayLinkResponseBase
    {
        public string OTPReferenceNumber { get; set; }
        public string OTPRequestId { get; set; }
    }

    public class ApplePayStartSessionReq : PayLinkRequestBase
    {
    }

    /// <summary>An Apple Pay merchant session, as the browser's ApplePaySession takes it.</summary>
    public class ApplePayStartSessionRes : PayLinkResponseBase
    {
        public string displayName { get; set; }
        public string domainName { get; set; }
        public long epochTimestamp { get; set; }
        public long expiresAt { get; set; }
        public string merchantIdentifier { get; set; }
        public string nonce { get; set; }
        public string operationalAnalyticsIdentifier { get; set; }
        public int retries { get; set; }
        public string signature { get; set; }
        public string merchantSessionIdentifier { get; set; }
    }

    /// <summary>A web Samsung Pay payment; AmountTrxn in major units, CurrencyCodeTrxn the numeric currency code.</summary>
    public class InitiateSamsungPayReq : PayLinkRequestBase
    {
        public decimal AmountTrxn { get; set; }
        public string CurrencyCodeTrxn { get; set; }
        public string ReturnURL { get; set; }
        public int _3dHostId { get; set; }
        public int WalletHostId { get; set; }
    }

    public class InitiateSamsungPayRes : PayLinkResponseBase
    {
        public string ThreeDSUrl { get; set; }
    }
}
