using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A card or wallet payment waiting for its 3-D Secure (or wallet) step, by its token.</summary>
    public class ThreeDSTrxn
    {
        public Guid ThreeDSTxnGuid { get; set; }
        public int TxnStatus { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public string ReturnURL { get; set; }
        public string ResponseURL { get; set; }
        public string GatewayType { get; set; }
        public string Currency { get; set; }
        public decimal Amount { get; set; }
        public string PaymentServerURL { get; set; }
        public string MerchTxnRef { get; set; }
        public string OrderInfo { get; set; }
        public string Command { get; set; }
        public string OriginalRequest { get; set; }
    }
}
