namespace Common.DbPropertyLayer
{
    /// <summary>A kind of transaction and the channel (TransactionChannel) it is taken through.</summary>
    public class TransactionTypes
    {
        public int TransactionTypeId { get; set; }
        public int TransactionChannel { get; set; }
    }
}
