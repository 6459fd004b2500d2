namespace Common.DbPropertyLayer
{
    public class Merchant
    {
        public long MerchantRefId { get; set; }
        public decimal MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantNameAr { get; set; }
        public int? BankId { get; set; }
        public int? CountryId { get; set; }
        public string CreditorAccountNumber { get; set; }
        public int? CategoryCodeId { get; set; }
        public string CategoryCodeName { get; set; }
        public string MerchantSecureKey { get; set; }
    }
}
