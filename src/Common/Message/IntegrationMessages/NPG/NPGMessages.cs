/*
 * Request and response shapes for the card switch. The request carries the card, amount, STAN,
 * terminal and acquirer data, plus OriginalRRN for an earlier transaction. The response returns
 * the action code, message, amount, authorization code and RRN.
 */
namespace Common.Message.IntegrationMessages.NPG
{
    /// <summary>An ISO 8583 message to the card switch (NPG) as JSON; Amount is in minor units.</summary>
    public class NPGRequest : ExternalRequestBase
    {
        public string MTI { get; set; }
        public string ProcessingCode { get; set; }
        public string PAN { get; set; }
        public string Expiry { get; set; }
        public string CVV2 { get; set; }
        /// <summary>
        /// Nullable in both request and response, so the amount can be left out.
        /// </summary>
        public long? Amount { get; set; }
        public string Currency { get; set; }
        public string STAN { get; set; }
        public string TerminalId { get; set; }
        public string MerchantName { get; set; }
        public string MCC { get; set; }
        public string AcquiringInstID { get; set; }
        public string AcquirerCode { get; set; }
        public string OriginalRRN { get; set; }
    }

    public class NPGResponse : ExternalResponseBase
    {
        public string ActionCode { get; set; }
        public string Message { get; set; }
        public long? Amount { get; set; }
        public string AuthCode { get; set; }
        public string RRN { get; set; }
    }
}
