/*
 * Messages for the 3-D Secure server: a create request with the sale's merchant, amount, currency,
 * response address and original request; a lookup by transaction GUID signed with SecureHash; and
 * a lookup result that wraps the stored ThreeDSTrxn.
 */
using Framework.Definitions;

namespace Common.Message.IntegrationMessages.ThreeDSServer
{
    /// <summary>A sale waiting on 3-D Secure, as the 3-D Secure server keeps it; TxnStatus 0 is new, 1 is in progress.</summary>
    public class ThreeDSTrxn
    {
        public string ThreeDSTxnGuid { get; set; }
        public string MerchantID { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public int TxnStatus { get; set; }
        public string ResponseURL { get; set; }
        public string Setup3dsURL { get; set; }
        /// <summary>
        /// The original request is kept as one string.
        /// </summary>
        public string OriginalRequest { get; set; }
    }

    public class CreateThreeDSTxnReq
    {
        public string MerchantID { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string ResponseURL { get; set; }
        public string OriginalRequest { get; set; }
    }

    public class GetThreeDSTxnReq
    {
        public string ThreeDSTxnGuid { get; set; }
        public string MerchantID { get; set; }
        /// <summary>
        /// A timestamp as text, sent with SecureHash as in the UPG and tokenization requests.
        /// </summary>
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class GetThreeDSTxnRes
    {
        /// <summary>
        /// Success starts as SuccessEnum.Fail, so a response that is built but never filled reports
        /// failure.
        /// </summary>
        public SuccessEnum Success { get; set; } = SuccessEnum.Fail;
        public string Message { get; set; }
        public ThreeDSTrxn ThreeDSTrxn { get; set; }
    }
}
