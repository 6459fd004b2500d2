namespace Common.DbPropertyLayer
{
    /// <summary>A notification shown to a merchant app user; ISOQR is the QR it asks the user to pay.</summary>
    public class UserNotification
    {
        public long Id { get; set; }
        public string ISOQR { get; set; }
        public bool IsPaid { get; set; }
    }
}
