/*
 * Declares request and reply shapes for wallet operations (a quick code, a transfer to another
 * wallet and a request to pay) at three levels. The first level is the PayLink messages built on
 * PayLinkRequestBase and PayLinkResponseBase. The second is the R2PReq and R2PRes pair, which adds
 * the caller's merchant and terminal. The third is the messages in the PWMS-named namespaces,
 * whose requests each carry a ChannelId and a SecureHash. No type here converts into another, so a
 * field often changes type between levels, and the code that moves values across must convert it.
 * The last two namespaces hold the merchant and terminal activity check and the shadow balance
 * check, which pass whole entity objects.
 */
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>
    /// Carries only the amount beyond the base request, with no currency, merchant or terminal
    /// fields. GenerateQuickCodeRequest holds those next to an AmountValue of the same decimal
    /// type.
    /// </summary>
    public class GenerateQuickCodeReq : PayLinkRequestBase
    {
        public decimal AmountValue { get; set; }
    }

    /// <summary>A wallet quick code; also the wallet system's reply.</summary>
    public class GenerateQuickCodeRes : PayLinkResponseBase
    {
        public string QuickCode { get; set; }
    }

    /// <summary>A transfer from the merchant's wallet to another wallet (RecieverNumber); Amount in major units.</summary>
    public class SendM2MReq : PayLinkRequestBase
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// Currency is a string here but an int in RequestToPayReq, R2PReq and R2PRequest, so the
        /// two flows cannot share a currency value without conversion.
        /// </summary>
        public string Currency { get; set; }
        public string RecieverNumber { get; set; }
        /// <summary>
        /// M2MRequest uses the same FeesField list type, so the list can be assigned across as is;
        /// nothing initialises it, so it may be null as well as empty.
        /// </summary>
        public List<FeesField> AdditionalDataFields { get; set; }
        /// <summary>
        /// Tip and fee sit beside Amount as separate decimals, while M2MRequest has only Amount, so
        /// these types do not say whether the tip and fee are added to it.
        /// </summary>
        public decimal TipAmount { get; set; }
        public decimal FeesAmount { get; set; }
    }

    public class SendM2MRes : PayLinkResponseBase
    {
        public string TxnDate { get; set; }
        public string ExternalTxnId { get; set; }
        /// <summary>
        /// This is a long here but a string in M2MResponse, so copying it across needs a parse,
        /// which fails on an empty or non-numeric value; TxnDate stays text and these types never
        /// parse it.
        /// </summary>
        public long PWMSTxnId { get; set; }
    }

    /// <summary>A request to pay sent to a consumer's mobile; AmountTrxn, when given, is the amount in minor units.</summary>
    public class RequestToPayReq : PayLinkRequestBase
    {
        public decimal Amount { get; set; }
        public decimal AmountTrxn { get; set; }
        public int Currency { get; set; }
        public string MobileNumber { get; set; }
        public string ConsumerMobileNumber { get; set; }
        public string ISOQR { get; set; }
        /// <summary>
        /// TxnId and SystemReference are non-nullable longs, so an unset value reads as 0 rather
        /// than null.
        /// </summary>
        public long TxnId { get; set; }
        public long SystemReference { get; set; }
        public decimal ConvenienceFeeFixed { get; set; }
        public decimal ConvenienceFeePercentage { get; set; }
        public decimal Tip { get; set; }
        public string LoyaltyNumber { get; set; }
        public string CustomerLabel { get; set; }
        public string PurposeOfTransaction { get; set; }
        public string BillNumber { get; set; }
        public string MerchantReference { get; set; }
        public string Validity { get; set; }
        public string PayeeNote { get; set; }
        public string PayerMessage { get; set; }
        /// <summary>
        /// Kept as one unstructured string; R2PReq holds it under the same name and type, but
        /// R2PRequest has no such field.
        /// </summary>
        public string MomoPaySubMerchantsDataStr { get; set; }
    }

    /// <summary>
    /// Repeats the reference, receiver and QR fields of R2PRes and adds ReceiverAccountNumber,
    /// TxnDate, MerchantReference and Validity, which R2PRes does not carry.
    /// </summary>
    public class RequestToPayRes : PayLinkResponseBase
    {
        public string MoMoPayR2PRef { get; set; }
        public string ReceiverAccountNumber { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
        public string TxnDate { get; set; }
        public string MerchantReference { get; set; }
        public string Validity { get; set; }
        public string MName { get; set; }
        public string ISOQR { get; set; }
        public long SystemReference { get; set; }
    }
}

namespace Common.Message.CubeMessages
{
    /// <summary>A request to pay as the wallet system takes it, for the merchant and terminal of the caller.</summary>
    public class R2PReq
    {
        public decimal Amount { get; set; }
        public long TxnId { get; set; }
        public string ISOQR { get; set; }
        public string MobileNumber { get; set; }
        /// <summary>
        /// The merchant and terminal appear twice: as the strings MerchantId and TerminalId and,
        /// further down, as the ints MerchantRefId and TerminalNodeId. Nothing in the type checks
        /// that the two forms agree.
        /// </summary>
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string BillNumber { get; set; }
        public string ConsumerMobileNumber { get; set; }
        public decimal ConvenienceFeeFixed { get; set; }
        public decimal ConvenienceFeePercentage { get; set; }
        public int Currency { get; set; }
        public string CustomerLabel { get; set; }
        public string LoyaltyNumber { get; set; }
        public string MerchantReference { get; set; }
        public string PurposeOfTransaction { get; set; }
        public long SystemReference { get; set; }
        public string Validity { get; set; }
        public decimal Tip { get; set; }
        public string PayeeNote { get; set; }
        public string PayerMessage { get; set; }
        /// <summary>
        /// The flag and the nullable account id are separate fields, so the flag can be true while
        /// the id is null; CurrentUserBankId is nullable too.
        /// </summary>
        public bool IsMoMoPay { get; set; }
        public long? MomoPayAccountId { get; set; }
        public int? CurrentUserBankId { get; set; }
        public int MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public string MomoPaySubMerchantsDataStr { get; set; }
    }

    /// <summary>
    /// Unlike the PayLink replies, it derives from ResponseBase and carries ExternalRequest and
    /// ExternalResponse as plain strings beside its own Message.
    /// </summary>
    public class R2PRes : ResponseBase
    {
        public string ExternalRequest { get; set; }
        public string ExternalResponse { get; set; }
        public string Message { get; set; }
        public string MoMoPayR2PRef { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
        public string MName { get; set; }
        public string ISOQR { get; set; }
        public long SystemReference { get; set; }
    }
}

namespace Common.Message.CubeMessages.PWMS
{
    public class GenerateQuickCodeRequest
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string AmountCurrency { get; set; }
        public decimal AmountValue { get; set; }
        public int ChannelId { get; set; }
        /// <summary>
        /// AmountCurrency is text here while AmountValue keeps decimal precision; this type does
        /// not say which fields SecureHash covers.
        /// </summary>
        public string SecureHash { get; set; }
    }
}

namespace Common.Message.IntegrationMessages.PWMS
{
    public class M2MRequest
    {
        public int ChannelId { get; set; }
        public string MID { get; set; }
        public string TID { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// The receiver is named To here and RecieverNumber in SendM2MReq.
        /// </summary>
        public string To { get; set; }
        public List<CubeMessages.PayLink.FeesField> AdditionalDataFields { get; set; }
        public string SecureHash { get; set; }
    }

    public class M2MResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// This is a string here, unlike the long PWMSTxnId of SendM2MRes; Success stays false
        /// until something sets it.
        /// </summary>
        public string PWMSTxnId { get; set; }
        public string ExternalTxnId { get; set; }
    }

    /// <summary>A request to pay at the wallet system: the merchant's wallet asks the consumer's (MobileNumber) for Amount.</summary>
    public class R2PRequest
    {
        public int ChannelId { get; set; }
        public string MID { get; set; }
        public string TID { get; set; }
        public string MobileNumber { get; set; }
        public decimal Amount { get; set; }
        public int Currency { get; set; }
        public string ISOQR { get; set; }
        public string MerchantReference { get; set; }
        public decimal Tip { get; set; }
        public decimal ConvenienceFeeFixed { get; set; }
        public decimal ConvenienceFeePercentage { get; set; }
        public string BillNumber { get; set; }
        public string CustomerLabel { get; set; }
        public string LoyaltyNumber { get; set; }
        public string PurposeOfTransaction { get; set; }
        public string Validity { get; set; }
        public long TxnId { get; set; }
        public string ConsumerMobileNumber { get; set; }
        public string PayeeNote { get; set; }
        public string PayerMessage { get; set; }
        public string SecureHash { get; set; }
    }

    public class R2PResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Only SystemReference is numeric; the receiver fields and ISOQR are text, under the same
        /// names as in R2PRes.
        /// </summary>
        public long SystemReference { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverScheme { get; set; }
        public string MName { get; set; }
        public string ISOQR { get; set; }
    }
}

namespace Common.Message.Framework.core
{
    public class CheckActivityMerchantAndTerminalReq
    {
        /// <summary>
        /// Takes the merchant and terminal entities themselves rather than their ids, plus the
        /// channel to check them for.
        /// </summary>
        public DbPropertyLayer.Merchant CurrentMerchant { get; set; }
        public DbPropertyLayer.Terminal CurrentTerminal { get; set; }
        public Constants.TransactionChannel CheckForChannel { get; set; }
    }

    public class CheckActivityMerchantAndTerminalRes
    {
        /// <summary>
        /// The single flag starts false, so a reply that never sets it reads as not valid.
        /// </summary>
        public bool IsValid { get; set; }
    }
}

namespace Common.Message.BalanceManagement
{
    /// <summary>A debit of the merchant's balance, in minor units: the amount, tip and fee.</summary>
    public class ValidateShadowBalanceReq
    {
        public DbPropertyLayer.Merchant CurrentMerchant { get; set; }
        /// <summary>
        /// The three amounts are strings while NetAmount and MDRValue are decimals, so a consumer
        /// must parse them, and an empty or non-numeric string will not convert.
        /// </summary>
        public string TxnAmount { get; set; }
        public string TipAmount { get; set; }
        public string FeeAmount { get; set; }
        public string TerminalId { get; set; }
        public int TxnTypeId { get; set; }
        public int? CurrencyId { get; set; }
        /// <summary>
        /// IsShadowUpdated appears on both the request and the reply, so a state can be handed in
        /// and read back after the check.
        /// </summary>
        public bool IsShadowUpdated { get; set; }
        /// <summary>For a settled debit: its transaction, what the balance gives (NetAmount) and the discount taken (MDRValue).</summary>
        public long TrxnId { get; set; }
        public decimal NetAmount { get; set; }
        public decimal MDRValue { get; set; }
        public DbPropertyLayer.Transaction Transaction { get; set; }
    }

    public class ValidateShadowBalanceRes
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsShadowUpdated { get; set; }
    }
}
