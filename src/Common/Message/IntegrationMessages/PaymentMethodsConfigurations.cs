using Common.Constants;

namespace Common.Message.IntegrationMessages
{
    /// <summary>What an Apple Pay call is about.</summary>
    public class ApplePayConfigurations
    {
        public ApplePayConstants.TrasnactionType ApplePayTransactionType { get; set; }
    }

    /// <summary>What a Samsung Pay call is about.</summary>
    public class SamsungConfigurations
    {
        public SamsungConstants.TrasnactionType SamsungTransactionType { get; set; }
        public bool IsWebRequest { get; set; }
    }

    /// <summary>What a call to the loyalty-points host is about; the transaction type names the call.</summary>
    public class RENMETECTouchPointsConfigurations
    {
        public string RENMETECTouchPointsTransactionType { get; set; }
        public bool IsWebRequest { get; set; }
        public string SubMerchantId { get; set; }
        public string SubMerchantName { get; set; }
    }
}
