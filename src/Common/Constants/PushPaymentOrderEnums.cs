namespace Common.Constants
{
    public static class PushPaymentOrderEnums
    {
        public enum PushOrderTxnType
        {
            Sale = 0,
            Refund = 1,
            Inquiry = 2
        }

        /// <summary>New and Pending name the same state: created and not paid or cancelled yet.</summary>
        public enum PushOrderStatus
        {
            New = 0,
            Pending = 0,
            Cancelled = 1
        }
    }
}
