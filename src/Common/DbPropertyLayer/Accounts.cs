/*
 * Holds plain data classes, one per kind of payment account a merchant can hold, plus settlement
 * details and a stored-value balance. None of them has behavior, so a field noted as encrypted
 * holds whatever form its caller put in; encryption and decryption happen outside these classes.
 * Nullable fields stay null when no value is set.
 */
using System;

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
        /// <summary>
        /// A null BankId means the account carries no bank.
        /// </summary>
        public int? BankId { get; set; }
        public bool IsTemp { get; set; }
        public bool IsMerchant { get; set; }
    }

    /// <summary>A merchant's UPG account; UPGSecretKey is stored RC4-encrypted.</summary>
    public class UPGAccountData
    {
        public long Id { get; set; }
        /// <summary>
        /// UPGMerchantId is a long, unlike the string merchant ids elsewhere in this file, so a
        /// leading zero in an id cannot be kept.
        /// </summary>
        public long UPGMerchantId { get; set; }
        /// <summary>
        /// Only UPGSecretKey is noted as encrypted; SecretKey and SecureKeyForUPG are separate
        /// fields that carry no such note.
        /// </summary>
        public string UPGSecretKey { get; set; }
        public string SecretKey { get; set; }
        public string SecureKeyForUPG { get; set; }
        public string WebTerminalId { get; set; }
        public DateTime? CreationDate { get; set; }
        public string MerchantIdTahweel { get; set; }
        public bool IsMeezaDigitalEnabled { get; set; }
        public bool IsmVisaEnabled { get; set; }
        public bool IsDigitalQR { get; set; }
        public string DigitalQRTerminalId { get; set; }
    }

    /// <summary>A merchant's CyberSource account; MerchantId is stored RC4-encrypted.</summary>
    public class CyberSourceAccount
    {
        public long Id { get; set; }
        public int MerchantRefId { get; set; }
        public int BankId { get; set; }
        /// <summary>
        /// This value is encrypted per the class note, so matching it against a plain merchant id
        /// needs decryption first.
        /// </summary>
        public string MerchantId { get; set; }
        public string FingerPrintOrgId { get; set; }
        public string KeyId { get; set; }
        public string SecretKey { get; set; }
        public string OrgUnitId { get; set; }
        public string SamsungPayServiceId { get; set; }
        public int BankHostId { get; set; }
        /// <summary>
        /// IsDeleted marks the account on the row itself, so a deleted account can still be loaded
        /// unless readers filter on it.
        /// </summary>
        public bool IsDeleted { get; set; }
        public bool IsSubMerchant { get; set; }
        public string AggregatorId { get; set; }
    }

    /// <summary>
    /// This class adds no members, so a CyberSourceAccountVM can be passed wherever a
    /// CyberSourceAccount is expected.
    /// </summary>
    public class CyberSourceAccountVM : CyberSourceAccount
    {
    }

    public class ApplePayAccount
    {
        /// <summary>
        /// Id is an int here, while the other account ids in this file are long.
        /// </summary>
        public int Id { get; set; }
        public string InternalMerchantIdentifier { get; set; }
    }

    /// <summary>A MoMo Pay account; the leg accounts of a bank take the delivery, commission, logistic and discount parts of a split payment.</summary>
    public class MomoPayAccount
    {
        public long Id { get; set; }
        public int? BankId { get; set; }
        public string MomoPayMobileNumber { get; set; }
        public bool EnableMomoQRGenerator { get; set; }
        /// <summary>
        /// The role flags are independent bools, so one account may carry several roles; nothing
        /// here keeps them exclusive.
        /// </summary>
        public bool IsMaster { get; set; }
        public bool IsDelivery { get; set; }
        public bool IsCommission { get; set; }
        public bool IsLogisticFees { get; set; }
        public bool IsDiscount { get; set; }
    }

    /// <summary>A merchant's MPGS account; MerchantName is stored RC4-encrypted.</summary>
    public class MPGSAccountVM
    {
        public long Id { get; set; }
        public int MerchantRefId { get; set; }
        public int BankId { get; set; }
        public string MerchantName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string URL { get; set; }
        public int BankHostId { get; set; }
    }

    /// <summary>A merchant's MiGS account; the AMA credentials are stored RC4-encrypted.</summary>
    public class MiGSAccountVM
    {
        public long Id { get; set; }
        public int MerchantRefId { get; set; }
        public int BankId { get; set; }
        public string AMAUser { get; set; }
        public string AMAAccessCode { get; set; }
        public string AMAMerchantId { get; set; }
        public string AMAPassword { get; set; }
        public string AMASecretHashKey { get; set; }
        public int HostRefId { get; set; }
        public int BankHostId { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class MerchantSettlement
    {
        public int Id { get; set; }
        public string SettCurrency { get; set; }
        public int SettlementAccountType { get; set; }
        public string SettBankAccName { get; set; }
        public string SettBankAccNumber { get; set; }
    }

    /// <summary>A stored-value merchant's balance, in minor units.</summary>
    public class AMSBalance
    {
        public int MerchantRefId { get; set; }
        /// <summary>
        /// Balance is in minor units: with two decimal places, a Balance of 1050 means 10.50.
        /// </summary>
        public decimal Balance { get; set; }
    }
}
