namespace Common.Constants
{
    public static class InvoiceCloudCommunicatorErrorsConstants
    {
        public const string InvalidCustomerAccountId = "CustomerId";
        public const string InvalidAmount = "Amount";
        public const string InvalidSessionId = "SessionId";
    }
}
