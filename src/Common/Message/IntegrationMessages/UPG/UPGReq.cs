/*
 * One flat request shape covers UPG sales, QR data, mobile SDK calls and refunds. Fields that a
 * given call does not use keep their defaults: null for strings, zero for numbers and false for
 * flags.
 */
namespace Common.Message.IntegrationMessages.UPG
{
    /// <summary>A request for the UPG host before the adapter signs it; SecureHash carries the UPG secret key.</summary>
    public class UPGReq
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
        /// <summary>
        /// AmountTrxn and Amount are separate decimals carried side by side.
        /// </summary>
        public decimal AmountTrxn { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string Validity { get; set; }
        public string MerchantReference { get; set; }
        public string MobileNumber { get; set; }
        public string ConsumerMobileNumber { get; set; }
        public string LoyaltyNumber { get; set; }
        public string CustomerLabel { get; set; }
        public string PurposeOfTransaction { get; set; }
        public string BillNumber { get; set; }
        /// <summary>
        /// Tip and the two convenience fees are plain decimals, so they are zero when not set.
        /// </summary>
        public decimal Tip { get; set; }
        public decimal ConvenienceFeeFixed { get; set; }
        public decimal ConvenienceFeePercentage { get; set; }
        /// <summary>
        /// A long, like SystemReference, while NetworkReference and RefNumber are strings.
        /// </summary>
        public long TxnId { get; set; }
        public string ISOQR { get; set; }
        /// <summary>A refund (IsServiceRefund) names the UPG transaction (TxnId, SystemReference, NetworkReference, RefNumber) and the card.</summary>
        public bool IsServiceRefund { get; set; }
        public long SystemReference { get; set; }
        public string NetworkReference { get; set; }
        public string RefNumber { get; set; }
        public string RefundReason { get; set; }
        /// <summary>
        /// The card fields are all strings, including CVV2 and DateExpiration.
        /// </summary>
        public string PAN { get; set; }
        public string CVV2 { get; set; }
        public string DateExpiration { get; set; }
        public string CardHolderName { get; set; }
        public string ClientId { get; set; }
        public bool IsMobileSDK { get; set; }
        /// <summary>
        /// Coordinates are carried as text.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
