using Common.DbPropertyLayer;

namespace Common.Message.BalanceManagement
{
    /// <summary>A transaction to check against the merchant's shadow-balance limit; TxnAmount is in minor units.</summary>
    public class ValidateShadowBalanceReq
    {
        public Merchant CurrentMerchant { get; set; }
        public string TxnAmount { get; set; }
        public string TerminalId { get; set; }
        public int TxnTypeId { get; set; }
        public int CurrencyId { get; set; }
    }

    public class ValidateShadowBalanceRes
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
