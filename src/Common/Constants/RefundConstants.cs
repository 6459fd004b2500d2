namespace Common.Constants
{
    /// <summary>A transaction type, a row of the TransactionTypes table; and the ids (TxnTypeId) of the types the code names.</summary>
    public class TransactionTypes
    {
        public const int Purchase = 1;
        public const int PurchaseRefund = 2;
        public const int P2P = 7;
        public const int WalletRefund = 43;
        public const int Confirmation = 44;
        public const int ConfirmationRefund = 45;
        public const int CashIn = 46;
        public const int CashOut = 47;
        public const int CashOutRefund = 48;

        public int TransactionTypeId { get; set; }
        public string Name { get; set; }
        public string NameAr { get; set; }
        public int TransactionChannel { get; set; }
        public bool IsRefund { get; set; }
        /// <summary>The message type of its transactions ("600" and "700" for digital QR).</summary>
        public string MessageTypeID { get; set; }
    }

    /// <summary>Where a refund was asked from.</summary>
    public enum RefundTransactionSource
    {
        MerchantUserPanel = 1,
        WSCall = 2
    }

    /// <summary>The calls the card-tokenization service takes; each is posted to {TokenizationUrl}/{name}.</summary>
    public enum TokenizationCommunicatorActions
    {
        NonSecuredConnection
    }

    public static partial class ConfParameterConstants
    {
        public const string EnableRefundWithConvFees = "EnableRefundWithConvFees";
        public const string AcquirerFeesPercentage = "AcquirerFeesPercentage";
    }

    public static partial class MwServerConstants
    {
        public const string MessageTypeID = "MessageTypeID";
        public const string ManualEntryMode = "012";
        public const string TokenizationSecretKey = "tokenization-secret-key";
        public const string InvalidTransactionRefundAmount = "The refund amount is more than the transaction amount";
        public const string RefundAmountExceedsRemaining = "The refund amount is more than what is left to refund of the transaction";
        public const string TransactionAlreadyRefunded = "The transaction is already refunded";
        public const string InvalidDomesticRoute = "The transaction did not go through the domestic route";
        public const string InvalidCardNumber = "The card is not the card of the transaction";
    }
}
