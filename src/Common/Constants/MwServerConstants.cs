namespace Common.Constants
{
    public static class MwServerConstants
    {
        public const string InvalidRequest = "Invalid request";
        public const string RequestFieldsRequiredError = "Request fields required: {0}";
        public const string DateTimeLocalTrxn = "DateTimeLocalTrxn";
        public const string MerchantId = "MerchantId";
        public const string TerminalId = "TerminalId";
        public const string SecureHash = "SecureHash";
        public const string NotValidMerchantCountryId = "Not valid country id";
        public const string MerchantNotExistsError = "Merchant does not exist";
        public const string TerminalNotExistsError = "Terminal does not exist";
        public const string TerminalNotMerchant = "Terminal does not belong to the merchant";
        public const string InvalidMerchantBank = "Merchant has no valid bank";
        public const string NotAuthorized = "Not authorized";
        public const string RequestReplayed = "Request is expired or replayed";
        public const string ErrorTicketFormat = "Error ticket {0}";
        public const string AcceptLanguageHeader = "Accept-Language";
    }

    public static class GenericConstants
    {
        public const string ProductId = "ProductId";
    }

    public static class ConfParameterConstants
    {
        public const string TokenExpirationTimeLimit = "TokenExpirationTimeLimit";
        public const string RequestReplayTimeLimit = "RequestReplayTimeLimit";
    }
}
