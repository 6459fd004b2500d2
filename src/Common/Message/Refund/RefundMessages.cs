/*
 * Refund messages for several channels: a refund pre-check, a wallet (PWMS) refund and its
 * confirmation transfer, card refunds for NPS and NPG, an mVisa refund, a shadow-balance hold, and
 * a token lookup that returns card data. The NPG request inherits the NPS request and adds
 * nothing. The pre-check carries a long amount and the channel requests carry decimals; the
 * shadow-balance request carries its amount as a string.
 */
using Common.DbPropertyLayer;
using Common.Message.Framework.core;
using System;
using System.Collections.Generic;

namespace Common.Message.EBCMessages
{
    /// <summary>A refund asked of an approved transaction; amounts in minor units, TotalAmountRefunded what earlier refunds gave back.</summary>
    public class CheckTransactionForRefundReq
    {
        public long TransactionId { get; set; }
        public int TxnTypeId { get; set; }
        /// <summary>
        /// The transaction's state travels with the request: its type, whether it is refunded, its
        /// amount and its date.
        /// </summary>
        public bool IsRefunded { get; set; }
        /// <summary>
        /// A decimal, while the requested Amount below is a long.
        /// </summary>
        public decimal TransactionAmount { get; set; }
        public long Amount { get; set; }
        public int? BankId { get; set; }
        /// <summary>
        /// Written as Constants.CUBELang, resolved through the enclosing Common namespace.
        /// </summary>
        public Constants.CUBELang Lang { get; set; }
        public decimal TotalAmountRefunded { get; set; }
        public Merchant Merchant { get; set; }
        public int? HostRefId { get; set; }
        public DateTime? TxnDate { get; set; }
    }
}

namespace Common.Message.IntegrationMessages.PWMS
{
    /// <summary>A refund of a wallet payment (Txn) from the merchant's wallet; Amount in major units.</summary>
    public class PWMSRefundReq
    {
        /// <summary>
        /// The merchant's channel data rides along as a whole FetchMerchantChannelRes.
        /// </summary>
        public FetchMerchantChannelRes MerchantChannel { get; set; }
        public decimal Amount { get; set; }
        public string RefundReason { get; set; }
        public Transaction Txn { get; set; }
        /// <summary>
        /// Multi-refund and shadow-balance flags travel with the request as plain booleans.
        /// </summary>
        public bool IsEnableMultiRefund { get; set; }
        public RefundTransactionDetails RefundTransactionDetails { get; set; }
        public Merchant CurrentMerchant { get; set; }
        public bool IsShadowUpdated { get; set; }
    }

    /// <summary>
    /// Derives from ResponseBase and repeats the receiver fields of ConfirmRefundTransferRes,
    /// without its own Success flag.
    /// </summary>
    public class PWMSRefundRes : ResponseBase
    {
        public string Message { get; set; }
        public string TxnDate { get; set; }
        public string ExternalTxnId { get; set; }
        public string ReceiverAccountNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
    }

    /// <summary>The wallet system's refund of its transaction TahweelTxnId, from the merchant's wallet (MID).</summary>
    public class ConfirmRefundTransferReq
    {
        public int ChannelId { get; set; }
        public string MID { get; set; }
        public string TID { get; set; }
        public decimal Amount { get; set; }
        public string TahweelTxnId { get; set; }
        public string RefundReason { get; set; }
        public bool EnableMultiRefundPerBank { get; set; }
        /// <summary>
        /// Refund source and creator are nullable ints and may be left out.
        /// </summary>
        public int? RefundSource { get; set; }
        public int? RefundUserCreatorId { get; set; }
        public string SecureHash { get; set; }
    }

    public class ConfirmRefundTransferRes
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string TxnDate { get; set; }
        public string ExternalTxnId { get; set; }
        public string ReceiverAccountNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
    }
}

namespace Common.Message.NPSMessages
{
    /// <summary>A card refund of Transaction at its host; Amount in major units, the card as sent or from its token.</summary>
    public class RefundSaleNPSReq
    {
        public decimal Amount { get; set; }
        public string CVV { get; set; }
        public string DateExpiration { get; set; }
        public string PAN { get; set; }
        public Transaction Transaction { get; set; }
        public RefundTransactionDetails RefundTransactionDetails { get; set; }
        /// <summary>
        /// Card data can come as PAN, expiry and CVV, or as track 2, ICC data and PIN block; all of
        /// these are strings.
        /// </summary>
        public string Track2Data { get; set; }
        public string ICCardSystemRelatedData { get; set; }
        public string PinBlock { get; set; }
    }

    public class RefundSaleNPSRes : ResponseBase
    {
        public string ExternalTxnId { get; set; }
    }
}

namespace Common.Message.NPGMessages
{
    /// <summary>
    /// Adds nothing, so an NPG refund sends exactly the NPS fields.
    /// </summary>
    public class RefundSaleNPGReq : NPSMessages.RefundSaleNPSReq
    {
    }
}

namespace Common.Message.mVisaMessages
{
    /// <summary>A refund of an mVisa payment (Transaction); Amount in major units.</summary>
    public class P2MRefundmVisaReq
    {
        public decimal Amount { get; set; }
        public Transaction Transaction { get; set; }
        public RefundTransactionDetails RefundTransactionDetails { get; set; }
    }

    public class P2MRefundmVisaRes : ResponseBase
    {
        public string ExternalTxnId { get; set; }
    }
}

namespace Common.Message.BalanceManagement
{
    /// <summary>MessageTypeID 0 holds TxnAmount (minor units) against what is left to refund of Transaction; 1 releases it.</summary>
    public class ValidateRefundShadowBalanceReq
    {
        /// <summary>
        /// A string, unlike the numeric amounts of the other refund requests.
        /// </summary>
        public string TxnAmount { get; set; }
        public int MessageTypeID { get; set; }
        public Transaction Transaction { get; set; }
    }

    public class ValidateRefundShadowBalanceRes
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace Common.Message.IntegrationMessages.Tokenization
{
    /// <summary>The cards behind payment tokens, asked of the tokenization service.</summary>
    public class GetPaymentTokenReq
    {
        public List<string> Tokens { get; set; }
        /// <summary>
        /// MessageTypeID and the timestamp are sent with the hash, as in the other signed requests.
        /// </summary>
        public int MessageTypeID { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        public string SecureHash { get; set; }
    }

    public class GetPaymentTokenRes
    {
        public List<CardTokens> PaymentTokenList { get; set; }
    }

    public class CardTokens
    {
        public string Token { get; set; }
        public string CardNumber { get; set; }
        public string CardHolderName { get; set; }
        public string ExpDate { get; set; }
        /// <summary>
        /// A nullable int, unlike the string CVV of RefundSaleNPSReq.
        /// </summary>
        public int? CVV { get; set; }
        public string Track2Data { get; set; }
        public string ICCardSystemRelatedData { get; set; }
        public string PinBlock { get; set; }
    }
}
