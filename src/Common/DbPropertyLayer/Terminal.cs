namespace Common.DbPropertyLayer
{
    public class Terminal
    {
        public long NodeId { get; set; }
        public decimal TerminalId { get; set; }
        public int Status { get; set; }
        public bool IsCard { get; set; }
    }

    /// <summary>Links a terminal node to a merchant; the primary link is the terminal's owner.</summary>
    public class TerminalMerchant
    {
        public long NodeId { get; set; }
        public long MerchantRefId { get; set; }
        public bool IsPrimary { get; set; }
    }
}
