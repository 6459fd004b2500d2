/*
 * Declares the request and reply for capturing a card transaction and for voiding its
 * authorisation; both replies derive from ResponseBase.
 */
using Common.Constants;

namespace Common.Message.Framework.core
{
    /// <summary>The capture of an authorised transaction (TransactionId) on a terminal; Amount 0 captures all of it.</summary>
    public class CaptureTransactionBaseReq
    {
        public CUBELang RequestLanguage { get; set; }
        public string TransactionId { get; set; }
        public string NetworkReference { get; set; }
        public decimal Amount { get; set; }
        public string PAN { get; set; }
        public string ExpiryDate { get; set; }
        public string CVV2 { get; set; }
        /// <summary>
        /// TerminalId is a decimal while TransactionId and NetworkReference are strings, in the
        /// void request too.
        /// </summary>
        public decimal TerminalId { get; set; }
        public bool IsNotify { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNo { get; set; }
        public bool NotifyOrderPayment { get; set; }
        public string email { get; set; }
    }

    public class CaptureTransactionBaseRes : ResponseBase
    {
        public string Message { get; set; }
        public string ExternalTxnId { get; set; }
        public string AuthCode { get; set; }
        public string ReceiptNumber { get; set; }
        public string NetworkReference { get; set; }
        public string SystemReference { get; set; }
    }

    /// <summary>
    /// The void takes only identifiers, with no amount or card data, so it cannot name a partial
    /// amount.
    /// </summary>
    public class VoidAuthTransactionBaseReq
    {
        public string TransactionId { get; set; }
        public string NetworkReference { get; set; }
        public decimal TerminalId { get; set; }
    }

    public class VoidAuthTransactionBaseRes : ResponseBase
    {
        public string ExternalTxnId { get; set; }
    }
}
