namespace Common.Message.CubeMessages
{
    /// <summary>A transaction as the middleware asks a host to carry it out; AmountTrxn is in minor units.</summary>
    public class ExecuteTransactionReq
    {
        public string PAN { get; set; }
        public string DateExpiration { get; set; }
        public string CardHolderName { get; set; }
        public string AmountTrxn { get; set; }
        public string CurrencyCodeTrxn { get; set; }
        public string ResponseUrl { get; set; }
    }
}
