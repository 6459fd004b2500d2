
/*
 * Holds one flat record of a payment for a bank's notification host: merchant and terminal ids,
 * amount, references, payer and card-holder details. Every field is a string except
 * TransactionDateTime, so amounts and ids arrive already formatted as text.
 */
using System;

namespace Common.Message.BankNotificationManagement
{
    /// <summary>What a bank's notification host is told of a payment; sent along with the customer's SMS.</summary>
    public class BankNotificationModel
    {
        public string Action { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantRefId { get; set; }
        public string TerminalNodeId { get; set; }
        /// <summary>
        /// Text, not a number, so the sender decides the amount's formatting.
        /// </summary>
        public string TransactionAmount { get; set; }
        public string HostRefId { get; set; }
        public string ExternalReceiptNo { get; set; }
        public string PayLinkUrl { get; set; }
        public string PayerName { get; set; }
        public string MerchantMessage { get; set; }
        public string TransactionId { get; set; }
        public string CardHolderName { get; set; }
        /// <summary>
        /// Only a masked card value travels here. The model has no field for a full PAN.
        /// </summary>
        public string MaskCard { get; set; }
        public DateTime TransactionDateTime { get; set; }
    }
}
