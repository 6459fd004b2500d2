using Common.Constants;
using System.Collections.Generic;

namespace Common.Message.IntegrationMessages.ApplePay
{
    /// <summary>The session data of an Apple Pay merchant: the bank's domains and partner name, the merchant's identifier.</summary>
    public class SharedReq
    {
        public List<string> DomainNames { get; set; }
        public string EncryptTo { get; set; }
        public string InternalMerchantIdentifier { get; set; }
        public string PartnerMerchantName { get; set; }
        public ApplePayConstants.TrasnactionType ApplePayTransactionType { get; set; }
    }

    /// <summary>A payment-session request of an Apple Pay platform integrator for one of its merchants.</summary>
    public class StartSessionReq : ExternalRequestBase
    {
        public string merchantIdentifier { get; set; }
        public string displayName { get; set; }
        public string initiative { get; set; }
        public string initiativeContext { get; set; }
        public List<string> domainNames { get; set; }
        public string encryptTo { get; set; }
    }

    /// <summary>Apple Pay's reply as it came: Response is its JSON body.</summary>
    public class SharedRes : ExternalResponseBase
    {
        public string Response { get; set; }
    }

    /// <summary>An Apple Pay merchant session, handed to the browser as it is.</summary>
    public class StartSessionRes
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
}
