namespace Common.DbPropertyLayer
{
    public class MerchantCategoryCode
    {
        public int Id { get; set; }
        public string CatName { get; set; }
    }

    /// <summary>A merchant group of a bank and the defaults its merchants are registered with.</summary>
    public class GroupCategoryCodeAccounts
    {
        public int Id { get; set; }
        public int BankId { get; set; }
        public string GroupName { get; set; }
        public int? SettlementCurrency { get; set; }
        public bool IsTokenized { get; set; }
        public int? TokenizationType { get; set; }
        public bool MomopayEnable { get; set; }
        public string NotifyURL { get; set; }
        public long? CyberSourceAccountId { get; set; }
        public bool InvoiceCloudEnable { get; set; }
        public bool PayLinkEnabled { get; set; }
        public bool EnForce3DS { get; set; }
    }

    /// <summary>A category code of a group, with the names of both.</summary>
    public class GroupCategoryCodeRelation
    {
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int CategoryCodeId { get; set; }
        public string CategoryCodeName { get; set; }
    }

    /// <summary>An anonymous Lightbox hash already used by a merchant's terminal.</summary>
    public class AnonymousSecureHash
    {
        public string SecureHash { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
    }
}
