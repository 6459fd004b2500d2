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
        public int MerchantRefIdForSupportServices { get; set; }
        public decimal MerchantIdForSupportServices { get; set; }
        public string MerchantSecureKey { get; set; }
        public int? CountryId { get; set; }
        public bool IsUPG { get; set; }
        public long? UPGAccountId { get; set; }
        public string UPGMerchantId { get; set; }
        public string UPGSecretKey { get; set; }
        public string DigitalQRTerminalId { get; set; }
        public string WebTerminalId { get; set; }
        public long? WalletAccountId { get; set; }
        public long? mVisaAccountId { get; set; }
        public bool IsTahweel { get; set; }
        public bool IsAllowCard { get; set; }
    }
}
