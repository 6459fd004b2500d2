using System;

namespace Common.DbPropertyLayer
{
    /// <summary>A notification shown to a merchant app user, mostly about a transaction (TransId); ISOQR is a QR it asks the user to pay.</summary>
    public class UserNotification
    {
        public long Id { get; set; }
        public int? MerchantRefId { get; set; }
        public string ISOQR { get; set; }
        public bool IsPaid { get; set; }
        public DateTime? Date { get; set; }
        public long? TransId { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string Message { get; set; }
        public string MessageAr { get; set; }
    }

    /// <summary>A notification with the summary of its transaction; Amount is in major units.</summary>
    public class UserMobileNotification
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public int? MerchantRefId { get; set; }
        public string Message { get; set; }
        public string MessageAr { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public bool IsPaid { get; set; }
        public bool IsSeen { get; set; }
        public long? TransId { get; set; }
        public string ExternalTxnId { get; set; }
        public decimal? Amount { get; set; }
        public int? TxnTypeId { get; set; }
        public int? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public int DecimalPlace { get; set; }
    }
}
