namespace Common.DbPropertyLayer
{
    public class Merchant
    {
        public int MerchantRefId { get; set; }
        public decimal MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantNameAr { get; set; }
        public int? BankId { get; set; }
        public int? CountryId { get; set; }
        public int? StateId { get; set; }
        public string CreditorAccountNumber { get; set; }
        public int? CategoryCodeId { get; set; }
        public string CategoryCodeName { get; set; }
        public string MerchantSecureKey { get; set; }
        public bool IsTerminalsActive { get; set; }
        public bool IsMerchantApp { get; set; }
        public bool QRLink { get; set; }
        public bool? CanRefund { get; set; }
        public int? AggregatorId { get; set; }
        public int? SettlementId { get; set; }
        public bool IsSVAAccount { get; set; }
        public bool AllowM2M { get; set; }
        public bool AllowCashOut { get; set; }
        public bool Enforce3DSecure { get; set; }
        public decimal? AmountEnforce3DS { get; set; }
        public bool VPOSEnabled { get; set; }
        public bool IsTahweel { get; set; }
        public long? WalletAccountId { get; set; }
        public bool IsmVisa { get; set; }
        public long? mVisaAccountId { get; set; }
        public bool IsMoMoPay { get; set; }
        public long? MomoPayAccountId { get; set; }
        public bool IsUPG { get; set; }
        public long? UPGAccountId { get; set; }
        public bool IsCyberSource { get; set; }
        public bool IsMPGS { get; set; }
        public bool IsBenefit { get; set; }
        public bool IsTouchPoint { get; set; }
        public long? TouchPointAccountId { get; set; }
        public byte[] Logo { get; set; }
        public bool IsAllowCard { get; set; }
    }
}
