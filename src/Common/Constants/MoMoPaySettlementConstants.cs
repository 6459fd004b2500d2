/*
 * Holds the codes and texts for MoMo Pay settlement and refunds. These are the type and status
 * numbers stored on callback requests, the states and hold reasons of a transfer that waits for
 * delivery, the refund error texts returned to callers, and the names of the configuration
 * switches that choose how a refund is sent. MwServerConstants and ConfParameterConstants are
 * partial and are completed in MwServerConstants.cs, so a member name may be declared in only one
 * of the two files, or the build fails.
 */
namespace Common.Constants
{
    public static partial class MOMOPayConstants
    {
        /// <summary>MomoPayCallBackRequest.CallBackType of the refund requests: the same numbers as MOMOPayTransactionType.</summary>
        public static class MomoPayCallBackRequestType
        {
            /// <summary>
            /// These are stored as ints in CallBackType, so they must keep matching
            /// MomoPayCallBackTypes, where 2 is PayToMerchant and 5 is TransferCallback.
            /// </summary>
            public const int TransferFromMerchant = 2;
            public const int TransferFromMasterMerchant = 5;
        }

        public static class MomoPayCallBackRequestStatus
        {
            /// <summary>
            /// Pending shares the value 1 with MomoPayCallBackStatuses.Initiated, so both read the
            /// same stored status.
            /// </summary>
            public const int Pending = 1;
        }

        /// <summary>How a refund reached the customer, as MTNRefundService reports it.</summary>
        public static class RefundType
        {
            public const string Transfer = "transfer";
            public const string Refund = "refund";
        }
    }

    /// <summary>MomoPayCallBackRequest.CallBackType: the same numbers as MOMOPayConstants.MOMOPayTransactionType.</summary>
    public enum MomoPayCallBackTypes
    {
        /// <summary>
        /// The numbers start at 2 rather than 0 because they are written to the int column
        /// CallBackType. Renumbering a member would misread rows already stored.
        /// </summary>
        PayToMerchant = 2,
        TransferCallback = 5,
        Refund = 6,
        MerchantTransfer = 7
    }

    /// <summary>MomoPayCallBackRequest.CallBackStatus, beside MoMoPayCallBackStatusEum (New = 1, Processed = 2, Failed = 3).</summary>
    public enum MomoPayCallBackStatuses
    {
        /// <summary>
        /// Processing (4) has no counterpart among the three values of MoMoPayCallBackStatusEum, so
        /// a row in that state cannot be read as that enum.
        /// </summary>
        Initiated = 1,
        Processed = 2,
        Failed = 3,
        Processing = 4
    }

    public enum MomoPayTransferAfterDeliveryStatusEum
    {
        Ready = 1,
        Hold = 2,
        Failed = 3,
        Transferred = 4
    }

    public enum MomoPayTransferAfterDeliveryStatusHoldReasonEum
    {
        ChargeBackMerchant = 1
    }

    /// <summary>
    /// ChargeBackMerchant keeps the value 1, as in the single-member enum above, so a stored reason
    /// of 1 reads the same through either enum.
    /// </summary>
    public enum MomoPayTransferAfterDeliveryHoldReasons
    {
        ChargeBackMerchant = 1,
        Refund = 2,
        MerchantTransfer = 3
    }

    public enum RefundRequestStatus
    {
        Initiated = 1
    }

    public enum MwServerResponseCode
    {
        /// <summary>
        /// ValidRequest is 0, so a response-code field that was never assigned already equals
        /// ValidRequest.
        /// </summary>
        ValidRequest = 0
    }

    public static partial class MwServerConstants
    {
        public const string TransactionNotSetteled = "The transaction is not settled yet";
        public const string TransactionAlreadySetteled = "The transaction is already settled";
        public const string InvalidMasterMerchant = "The merchant is not a MoMo Pay master merchant";
        public const string InvalidMerchant = "Invalid merchant";
        public const string CantSettleUndeliveredTransaction = "The transaction cannot be settled before it is delivered";
        public const string TransferOnHold = "The transfer is on hold";
        /// <summary>
        /// The {0} placeholder must be filled through string.Format with the transfer's error text.
        /// Used as is, the braces show in the message.
        /// </summary>
        public const string MoMoTransferFailed = "The MoMo transfer failed: {0}";
        public const string MerchantDoesnotAllowRefund = "The merchant is not allowed to refund";
        public const string InvalidMomoPayAccountData = "The merchant has no MoMo Pay account";
        public const string TransactionIsNotValidToRefund = "The transaction cannot be refunded";
        public const string InvalidSubMerchant = "Invalid sub-merchant";
        public const string HoldAganistRefund = "The transfer is on hold against a refund";
        public const string HoldAganistTransferTransaction = "The transfer is on hold against a merchant transfer";
        public const string InvalidDeliveryAmount = "Invalid delivery amount";
        public const string UnableToRefundDeliveryAmount = "The delivery amount of a settled transaction cannot be refunded";
        public const string UnableToRefundLogisticFees = "The logistic fees of a settled transaction cannot be refunded";
    }

    public static partial class ConfParameterConstants
    {
        /// <summary>
        /// These are row names in SysConfiguration, not the switches themselves; the Value stored
        /// under each name decides whether that refund path is on.
        /// </summary>
        public const string EnableTransferInsteadOfRefundAPI = "EnableTransferInsteadOfRefundAPI";
        public const string EnableRefundAPIFirstThenTransfer = "EnableRefundAPIFirstThenTransfer";
        public const string EnableMomoRefundUsingR2p = "EnableMomoRefundUsingR2p";
    }
}
