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
}
