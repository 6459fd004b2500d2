using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;

namespace Common.Message.Framework.core
{
    public class FetchMerchantChannelReq
    {
        public Merchant Merchant { get; set; }
    }

    /// <summary>The channel settings a merchant is served with: its own, or those of the merchant
    /// that provides its support services.</summary>
    public class FetchMerchantChannelRes : PayLinkResponseBase
    {
        public long MerchantRefIdForSupportServices { get; set; }
        public decimal MerchantIdForSupportServices { get; set; }
        public string MerchantSecureKey { get; set; }
        public int? CountryId { get; set; }
    }
}
