namespace Common.DbPropertyLayer
{
    /// <summary>A merchant's account at the card-tokenization service.</summary>
    public class TokenizationAccount
    {
        public int Id { get; set; }
        public int TokenizationType { get; set; }
        public string ApiKey { get; set; }
    }

    /// <summary>A merchant's account at the loyalty-points (Touch Points) host.</summary>
    public class TouchPointAccount
    {
        public long Id { get; set; }
        public string SubMerchantId { get; set; }
        public string SubMerchantName { get; set; }
    }
}
