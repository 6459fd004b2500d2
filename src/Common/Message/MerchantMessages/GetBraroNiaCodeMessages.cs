namespace Common.Message.MerchantMessages
{
    public class GetBraroNiaCodeReq
    {
        public int MerchantRefId { get; set; }
        public int? TerminalNodeId { get; set; }
        public long? WalletAccountId { get; set; }
    }

    /// <summary>A merchant's static ISO QR and the wallet and mVisa ids it carries.</summary>
    public class GetBraroNiaCodeRes : ResponseBase
    {
        public string MerchantName { get; set; }
        public string TahweelMerchantId { get; set; }
        public string mVisaMerchantId { get; set; }
        public string ISOQR { get; set; }
    }
}
