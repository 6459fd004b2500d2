using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A payment or refund taken for a merchant; Amount is in minor units of CurrencyId, ResponseCode 0 is approved.</summary>
    public class Transaction
    {
        public long ID { get; set; }
        public string MessageId { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public int TxnTypeId { get; set; }
        public int TransactionMethodId { get; set; }
        public decimal Amount { get; set; }
        public int CurrencyId { get; set; }
        public int? ResponseCode { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string ExtraInformation { get; set; }
        public string InvoiceNumber { get; set; }
        public string BillerId { get; set; }
        public string OrderId { get; set; }
        public string ExternalReceiptNo { get; set; }
        public string MerchantReference { get; set; }
        public DateTime Date { get; set; }
        public string CardNo { get; set; }
        public string CardHolderName { get; set; }
        public decimal FeeAmount { get; set; }
        public decimal TipAmount { get; set; }
        /// <summary>The key of the transaction's receipt page, given by the database.</summary>
        public string ReceiptToken { get; set; }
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
