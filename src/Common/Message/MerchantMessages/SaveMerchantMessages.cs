/*
 * Merchant creation messages. SaveMerchantReq bundles a merchant with its settlement, MDR
 * templates, limits, user details and one entry or list per payment account type. The response
 * returns the web terminal id and a nullable pipeline id. Separate request pairs issue a new
 * merchant id for a bank and a new mVisa account id.
 */
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace Common.Message.MerchantMessages
{
    /// <summary>A merchant to store with its settlement, limits, accounts and user.</summary>
    public class SaveMerchantReq
    {
        public Merchant Merchant { get; set; }
        public MerchantSettlement MerchantSettlementData { get; set; }
        /// <summary>
        /// A list of templates, whereas the settlement and transaction limit are single objects.
        /// </summary>
        public List<MerchantMDRExpTemplate> MerchantMDRExpTemplate { get; set; }
        public TransactionLimit MerchantTransactionLimit { get; set; }
        /// <summary>
        /// A plain decimal, so an unset limit is sent as zero.
        /// </summary>
        public decimal MaxBalanceLimit { get; set; }
        public string MerchantUserName { get; set; }
        public string MerchantUserFullName { get; set; }
        public string MerchantUserEmail { get; set; }
        public int MerchantNotificationMethod { get; set; }
        /// <summary>
        /// The acting user's bank and id, separate from the merchant user's name, full name and
        /// e-mail above.
        /// </summary>
        public int CurrentUserBankId { get; set; }
        public int CurrentUserId { get; set; }
        /// <summary>
        /// MiGS, MPGS and CyberSource accounts come as lists; EPG, UPG, mVisa, MoMo and
        /// tokenization accounts come as single objects.
        /// </summary>
        public List<MiGSAccountVM> MerchantMiGSAccount { get; set; }
        public List<MPGSAccountVM> MerchantMPGSAccount { get; set; }
        public List<CyberSourceAccountVM> MerchantCyberSourceAccount { get; set; }
        public EPGAccount EPGAccount { get; set; }
        public UPGAccountData UPGAccountData { get; set; }
        public mVisaAccount MerchantmVisaAccount { get; set; }
        public MomoPayAccount MomoPayAccount { get; set; }
        public TokenizationAccount TokenizationAccount { get; set; }
    }

    public class SaveMerchantRes : ResponseBase
    {
        /// <summary>
        /// Decimal, like GetNewMerchantIdRes.MerchantId.
        /// </summary>
        public decimal WebTerminalTerminalId { get; set; }
        public long? PipelineId { get; set; }
    }

    public class GetNewMerchantIdReq
    {
        public int BankId { get; set; }
    }

    public class GetNewMerchantIdRes : ResponseBase
    {
        public decimal MerchantId { get; set; }
    }

    /// <summary>A new mVisa account from the bank's mVisa BIN, kept temporary until the caller takes it.</summary>
    public class MVisaBinMerchantReq
    {
        public int BankId { get; set; }
        public bool IsSetmVisaBinRange { get; set; }
        public bool IsMerchant { get; set; }
        public int? AggregatorMerchantRefId { get; set; }
    }

    public class MVisaBinMerchantRes : ResponseBase
    {
        public string NewmVisaAccountId { get; set; }
        public string NewMerchantAccountId { get; set; }
        /// <summary>
        /// Nullable, so a response can carry the two account ids as strings without a NewId.
        /// </summary>
        public long? NewId { get; set; }
    }
}
