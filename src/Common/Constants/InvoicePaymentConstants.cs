namespace Common.Constants
{
    public static partial class MwServerConstants
    {
        public const string ServicePaymentsNotEnabled = "Service payments are not enabled";
        public const string MerchantNotInvoice = "The merchant is not registered with the invoice cloud";
        /// <summary>The receipt page of a transaction: {0} the BraroNiaRoot setting, {1} the transaction's receipt key.</summary>
        public const string ReceiptLongURLFormat = "{0}/Receipt?id={1}";
        /// <summary>The short receipt link: {0} the BraroNiaRoot setting, {1} the code UrlShortenerManager gave.</summary>
        public const string ReceiptShortURLFormat = "{0}/r/{1}";
    }

    /// <summary>How an invoice is paid at the invoice cloud.</summary>
    public enum InvoicePaymentMethod
    {
        Cash = 1
    }

    /// <summary>The actions told to a bank's notification host.</summary>
}
