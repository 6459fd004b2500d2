namespace Common.DbPropertyLayer
{
    /// <summary>A merchant's or terminal's Meeza Digital (Tahweel) wallet.</summary>
    public class WalletAccount
    {
        public long Id { get; set; }
        public string MobileNumber { get; set; }
        public string MerchantIdTahweel { get; set; }
    }

    /// <summary>A merchant's mVisa account; AccountId is stored RC4-encrypted.</summary>
    public class mVisaAccount
    {
        public long Id { get; set; }
        public string AccountId { get; set; }
    }

    /// <summary>A merchant's UPG account; UPGSecretKey is stored RC4-encrypted.</summary>
    public class UPGAccountData
    {
        public long Id { get; set; }
        public string UPGMerchantId { get; set; }
        public string UPGSecretKey { get; set; }
        public string MerchantIdTahweel { get; set; }
        public bool IsMeezaDigitalEnabled { get; set; }
        public bool IsmVisaEnabled { get; set; }
        public bool IsDigitalQR { get; set; }
        public string DigitalQRTerminalId { get; set; }
        public string WebTerminalId { get; set; }
    }

    /// <summary>A merchant's CyberSource account; MerchantId is stored RC4-encrypted.</summary>
    public class CyberSourceAccount
    {
        public int MerchantRefId { get; set; }
        public int BankId { get; set; }
        public string MerchantId { get; set; }
        public string FingerPrintOrgId { get; set; }
    }

    /// <summary>A merchant's MPGS account; MerchantName is stored RC4-encrypted.</summary>
    public class MPGSAccountVM
    {
        public int MerchantRefId { get; set; }
        public int BankId { get; set; }
        public string MerchantName { get; set; }
    }

    public class MerchantSettlement
    {
        public int Id { get; set; }
        public string SettCurrency { get; set; }
    }

    /// <summary>A stored-value merchant's balance, in minor units.</summary>
    public class AMSBalance
    {
        public int MerchantRefId { get; set; }
        public decimal Balance { get; set; }
    }
}
