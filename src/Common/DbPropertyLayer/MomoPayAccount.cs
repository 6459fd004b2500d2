namespace Common.DbPropertyLayer
{
    /// <summary>A merchant's MTN MoMo Pay account.</summary>
    public class MomoPayAccount
    {
        public long Id { get; set; }
        public string MobileNumber { get; set; }
        public bool EnableMomoQRGenerator { get; set; }
    }
}
