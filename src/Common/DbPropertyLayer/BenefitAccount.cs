namespace Common.DbPropertyLayer
{
    /// <summary>A merchant's BENEFIT gateway account; every field is stored RC4-encrypted.</summary>
    public class BenefitAccount
    {
        public int MerchantRefId { get; set; }
        public string TranportalID { get; set; }
        public string Password { get; set; }
        public string ResourceKey { get; set; }
        public string URL { get; set; }
        public string IV { get; set; }
    }
}
