namespace SOLRANEX.Utilities
{
    public static class Helper
    {
        /// <summary>The columns an invoice-cloud merchant's transactions may be sorted by (columns of the ExternalTransaction view).</summary>
        public enum MerchantLevelColumn
        {
            None = 0,
            Date = 1,
            Amount = 2,
            WalletRefNumber = 3,
            InvoiceId = 4,
            OrderId = 5,
            JournalNo = 6,
            MerchantName = 7
        }
    }
}
