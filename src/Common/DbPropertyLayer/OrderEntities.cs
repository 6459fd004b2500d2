using System;

namespace Common.DbPropertyLayer
{
    /// <summary>An order of a QR link, with the merchant and terminal it was made for.</summary>
    public class QROrderDetails
    {
        public string OrderId { get; set; }
        public string MerchantID { get; set; }
        public string TerminalID { get; set; }
    }

    /// <summary>A document the merchant attached to an invoice-cloud order.</summary>
    public class OrderDocuments
    {
        public long OrderId { get; set; }
        public string DocumentFilePath { get; set; }
        public string DocumentFileName { get; set; }
        public string FileDescription { get; set; }
    }

    /// <summary>A card BIN that a bank offers instalments for.</summary>
    public class InstallmentBin
    {
        public int BankId { get; set; }
        public string Bin { get; set; }
    }

    /// <summary>A transaction stored by the middleware; ResponseCode 0 is approved.</summary>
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
    }
}
