/*
 * Asks for the channel settings of a merchant entity and answers with one flat reply. The reply
 * holds an on or off flag per payment channel, the account ids behind those channels, terminal
 * ids, keys and terms text.
 */
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using System.Collections.Generic;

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
        /// <summary>
        /// The support-services merchant is given twice: as an int reference id and as a decimal
        /// id.
        /// </summary>
        public int MerchantRefIdForSupportServices { get; set; }
        public decimal MerchantIdForSupportServices { get; set; }
        public string MerchantSecureKey { get; set; }
        public int? CountryId { get; set; }
        public bool IsUPG { get; set; }
        /// <summary>Whether its card transactions go through the bank's domestic route.</summary>
        public bool IsDomesticRoute { get; set; }
        /// <summary>
        /// Account ids are nullable, so null stands for no account, whereas UPGMerchantId is a
        /// plain long that reads 0 when unset.
        /// </summary>
        public long? UPGAccountId { get; set; }
        public long UPGMerchantId { get; set; }
        public string UPGSecretKey { get; set; }
        public string DigitalQRTerminalId { get; set; }
        public bool IsTerminalsActive { get; set; }
        public bool IsAllowCard { get; set; }
        public bool IsTahweel { get; set; }
        public long? WalletAccountId { get; set; }
        public bool IsmVisa { get; set; }
        public long? mVisaAccountId { get; set; }
        public bool Enforce3DSecure { get; set; }
        public bool YallaPay { get; set; }
        public bool IsBenefit { get; set; }
        public bool IsPresentment { get; set; }
        public string TermsAndConditions { get; set; }
        public bool TermsAndConditionsEnabled { get; set; }
        public long? TouchPointAccountId { get; set; }
        public bool IsMeeza { get; set; }
        public bool IsNPG { get; set; }
        /// <summary>
        /// Three channels take a list of accounts rather than a single id, so a merchant can hold
        /// several; the lists can also be null.
        /// </summary>
        public List<long> MiGSAccountId { get; set; }
        public List<long> MPGSAccountId { get; set; }
        public List<CyberSourceAccount> CyberSourceAccountId { get; set; }
        public long? EPGAccountId { get; set; }
        public bool IsPayLink { get; set; }
        public string WebTerminalId { get; set; }
        public bool IsAllowPoint { get; set; }
    }
}
