using Common.Constants;

namespace SOLRANEX.HostsCommunicatorEngine
{
    /// <summary>What an MTN MoMo call is about: the kind of request, its reference id and the wallet it concerns.</summary>
    public class MOMOPayConfigurations
    {
        public MOMOPayConstants.MOMOPayTransactionType TransactionType { get; set; }
        public string RequestReferenceId { get; set; }
        public string MerchantLoginValue { get; set; }
        public string MomoPayApiUser { get; set; }
        public string MomoPayApiPassword { get; set; }
    }
}
