using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A payment or refund taken for a merchant; Amount is in minor units of CurrencyId, ResponseCode 0 is approved.</summary>
    public class Transaction
    {
        public long ID { get; set; }
        public string MessageId { get; set; }
        public int? MerchantRefId { get; set; }
        public int TerminalNodeId { get; set; }
        public int TxnTypeId { get; set; }
        public int TransactionMethodId { get; set; }
        public int MessageTypeId { get; set; }
        public decimal? Amount { get; set; }
        public int? CurrencyId { get; set; }
        public int? ResponseCode { get; set; }
        public string CardNo { get; set; }
        public string CardHolderName { get; set; }
        public int? HostRefId { get; set; }
        public decimal? RRN { get; set; }
        public string STAN { get; set; }
        public string AuthCode { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string ExtraInformation { get; set; }
        public string InvoiceNumber { get; set; }
        public string BillerId { get; set; }
        public string OrderId { get; set; }
        public string ExternalReceiptNo { get; set; }
        public string MerchantReference { get; set; }
        public bool IsCaptured { get; set; }
        public bool IsVoided { get; set; }
        public long? OriginalTxnId { get; set; }
        public DateTime? Date { get; set; }
        public string URN { get; set; }
        /// <summary>The key of the transaction's receipt page, given by the database.</summary>
        public string ReceiptToken { get; set; }
        public decimal? TipAmount { get; set; }
        public decimal? FeeAmount { get; set; }
        public int? AggregatorId { get; set; }
        /// <summary>Whether a refund was made of it; TotalAmountRefunded sums its refunds, RefundShadowAmount the refunds under way.</summary>
        public bool IsRefunded { get; set; }
        public decimal TotalAmountRefunded { get; set; }
        public decimal RefundShadowAmount { get; set; }
        /// <summary>The merchant's MerchantId and the terminal's TerminalId, read with the transaction.</summary>
        public decimal MerchantId { get; set; }
        public decimal TerminalId { get; set; }
        public string TahweelSchemeName { get; set; }
        public int? MerchantBranchId { get; set; }
    }

    /// <summary>The host that takes the cards of an IIN (the first six digits) for a bank, or for one merchant of it.</summary>
    public class TransactionRoute
    {
        public int BankId { get; set; }
        public string IIN { get; set; }
        public int? MerchantRefId { get; set; }
        public int? HostId { get; set; }
    }
}
