namespace Common.DbPropertyLayer
{
    /// <summary>A payment or refund taken for a merchant; Amount is in minor units of CurrencyId.</summary>
    public class Transaction
    {
        public long ID { get; set; }
        public int MerchantRefId { get; set; }
        public int TxnTypeId { get; set; }
        public string ExternalReceiptNo { get; set; }
    }

    public class TransactionTypes
    {
        public int TransactionTypeId { get; set; }
        public string Name { get; set; }
        public string NameAr { get; set; }
        public int TransactionChannel { get; set; }
        public bool IsRefund { get; set; }
    }
}
