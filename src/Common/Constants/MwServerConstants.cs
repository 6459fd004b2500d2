/*
 * Holds the shared literals of the request-handling layer: caller-facing error texts, the request
 * field names those texts cite, a header name, Arabic payment labels and the SysConfiguration
 * keys. Texts with a {0} placeholder are templates and go through string.Format before they are
 * returned. The field-name constants hold values equal to their own names, so they can stand where
 * a field's name is expected. MwServerConstants and ConfParameterConstants are partial and are
 * completed in MoMoPaySettlementConstants.cs, so no member name may appear in both files.
 */
namespace Common.Constants
{
    public static partial class MwServerConstants
    {
        public const string InvalidRequest = "Invalid request";
        /// <summary>
        /// The {0} takes the missing field names. For example, formatting it with MerchantId gives
        /// "Request fields required: MerchantId".
        /// </summary>
        public const string RequestFieldsRequiredError = "Request fields required: {0}";
        /// <summary>
        /// From here down to SecureHash the values are field names, not messages; each value equals
        /// its constant's name.
        /// </summary>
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
        /// <summary>
        /// This is a one-argument template: formatted with 42 it reads "Error ticket 42".
        /// </summary>
        public const string ErrorTicketFormat = "Error ticket {0}";
        /// <summary>
        /// This is the standard HTTP header through which a client names its preferred languages.
        /// </summary>
        public const string AcceptLanguageHeader = "Accept-Language";
        public const string ProductId = "ProductId";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string UserId = "UserId";
        public const string OldPassword = "OldPassword";
        public const string NewPassword = "NewPassword";
        public const string InvalidNewPassword = "NewPassword must be six digits with no running sequence";
        public const string BankConfigurationMissing = "Bank configuration is missing";
        public const string RequestError = "Request error";
        public const string ServerErrorPleaseTryAgain = "Server error, please try again";
        public const string ForgetPassword = "Forget Password";
        /// <summary>
        /// Both reset texts take one argument in {0}, so each must be formatted before it is shown.
        /// </summary>
        public const string ResetUserForMerchant = "Reset the password of merchant user {0}";
        public const string ResetUserForTerminal = "Reset the password of terminal user {0}";
        public const string MobileNumber = "MobileNumber";
        public const string ReferenceNumber = "ReferenceNumber";
        public const string CallBackURL = "CallBackURL";
        public const string RoleType = "RoleType";
        public const string RequestTokenNotFound = "AuthToken";
        public const string InvalidEnvironment = "Invalid environment";
        public const string HostNotExist = "Host does not exist";
        public const string MerchantIdAlreadyExist = "The merchant already exists";
        public const string InvalidVPOSConfiguration = "Payment links are not enabled for this VPOS terminal";
        public const string InvalidOrder = "Invalid order";
        public const string POID = "POID";
        public const string OrderId = "OrderId";
        public const string ServerConnectionError = "Could not connect to the server, please try again";
        public const string InvalidTerminal = "This terminal cannot do this";
        public const string InvalidAmount = "Invalid amount";
        public const string InvalidCurrency = "Invalid currency";
        public const string CurrencyCodeNotValid = "Currency code is not valid";
        public const string InvalidDateExpiration = "Invalid expiry date";
        public const string InvalidOriginalTxnId = "Invalid original transaction id";
        public const string TransactionNotFound = "Transaction not found";
        public const string InvalidTransaction = "Invalid transaction";
        public const string PAN = "PAN";
        public const string CardHolderName = "CardHolderName";
        public const string DateExpiration = "DateExpiration";
        public const string AmountTrxn = "AmountTrxn";
        public const string PointNotConfigureInBank = "Points are not configured for the bank";
        public const string InValidHostForPoint = "The merchant has no points account";
        public const string ErrorInReadingMessageFromServer = "Error in reading the message from the server";
        public const string InValidHostForApplePay = "The host is not an Apple Pay host";
        public const string MissingBankConfigurationForApplePay = "Apple Pay is not configured for the bank";
        public const string ApplePayIsNotEnable = "Apple Pay is not enabled for the merchant";
        /// <summary>
        /// The code is kept as a string of digits, so comparing it with an int currency field such
        /// as PushPaymentOrder.Currency needs a parse first.
        /// </summary>
        public const string DefaultWebTerminalCurrencyCode = "818";
        /// <summary>
        /// The value is the request field name CVV2, not a message.
        /// </summary>
        public const string CardSecurityCode = "CVV2";
        public const string ThreeDSResponseData = "ThreeDSResponseData";
        public const string GatewayType = "GatewayType";
        /// <summary>
        /// Despite its name, the value is the text returned for an unsupported currency.
        /// </summary>
        public const string Currency = "Currency is not supported";
        public const string BalanceViolation = "The amount exceeds the merchant's balance limit";
        /// <summary>
        /// An identifier cannot begin with a digit, so this name starts with an underscore.
        /// </summary>
        public const string _3DSHostNotExist = "No 3-D Secure host is set up for this card";
        public const string GateayNotResponding = "The gateway is not responding";
        public const string TransactionNotOpen = "The transaction is already captured or voided";
        public const string ThreeDSSecretKey = "paylink-3ds-server-key";
        public const string NotificationIdError = "The notification does not exist";
        public const string InvalidQRField = "Invalid QR";
        public const string OrderAlreadyPaid = "The order is already paid";
        public const string InvalidMerchantCity = "Invalid merchant city";
        public const string InvalidMerchantName = "Invalid merchant name";
        public const string InvalidCountryCode = "Invalid country code";
        public const string InvalidMerchantCategoryCode = "Invalid merchant category code";
        public const string InvalidNetworkId = "Invalid network id";
        public const string InvalidMerchantId = "Invalid merchant id";
        public const string InvalidMobileNumber = "Invalid mobile number";
        public const string MerchantQuickCodeTransaction = "The merchant has no collection account for quick codes";
        public const string MerchantM2MTransaction = "The merchant has no wallet account for transfers";
        public const string MerchantNotWallet = "The merchant or terminal is not enabled for the wallet";
        public const string InsufficientBalance = "The balance is not enough for this transaction";
    }

    public static class GenericConstants
    {
        /// <summary>
        /// The value equals MwServerConstants.ProductId, so either constant names the same field.
        /// </summary>
        public const string ProductId = "ProductId";
        /// <summary>
        /// These are Arabic display labels, one per payment kind named by the constant's prefix.
        /// </summary>
        public const string CardAr = "بطاقة";
        public const string PointAr = "نقاط";
        public const string TahweelAr = "ميزة ديجيتال";
        public const string mVisaAr = "فيزا";
        public const string CashAr = "نقدي";
    }

    public static class UserModuleConstants
    {
        public const string BlockedAccountForMissUse = "Your account is blocked for misuse";
    }

    public static class UPGConstants
    {
        public const int UPGHost = 10;
    }

    /// <summary>Names of the rows of the SysConfiguration table.</summary>
    public static partial class ConfParameterConstants
    {
        /// <summary>
        /// Each value must match a SysConfiguration.Name exactly. Spellings such as
        /// TimeToVaildateUser and BraroNiaRoot are part of the stored key, so changing a value
        /// finds no row.
        /// </summary>
        public const string TokenExpirationTimeLimit = "TokenExpirationTimeLimit";
        public const string RequestReplayTimeLimit = "RequestReplayTimeLimit";
        public const string MisuseEnabledForAPI = "MisuseEnabledForAPI";
        public const string BlockUserForMaxNumberOfSuccessLoginTrials = "BlockUserForMaxNumberOfSuccessLoginTrials";
        public const string TimeToBlockUserForMaxNumberOfSuccessLoginTrials = "TimeToBlockUserForMaxNumberOfSuccessLoginTrials";
        public const string UsersNotLoginForPastDays = "UsersNotLoginForPastDays";
        public const string FirstTimeLoginDormantDuration = "FirstTimeLoginDormantDuration";
        public const string LoginTrialsNumber = "LoginTrialsNumber";
        public const string TimeToVaildateUser = "TimeToVaildateUser";
        public const string IsCheckMerchantApp = "IsCheckMerchantApp";
        public const string MerchantAppName = "MerchantAppName";
        public const string BraroNiaRoot = "BraroNiaRoot";
        public const string UserPasswordExpiryDay = "UserPasswordExpiryDay";
        public const string ServicePaymentsEnabled = "ServicePaymentsEnabled";
        public const string CashEnabled = "CashEnabled";
        public const string DefaultCurrency = "DefaultCurrency";
        public const string TahweelNetworkID = "TahweelNetworkID";
        public const string BankURL = "BankURL";
        public const string ForceSendOrderNotificationToConsumer = "ForceSendOrderNotificationToConsumer";
        public const string SendOrderNotificationToMerchant = "SendOrderNotificationToMerchant";
        public const string LightboxURL = "LightboxURL";
        public const string Meeza3DSServerURL = "Meeza3DSServerURL";
        public const string Meeza3DSSecretKey = "Meeza3DSSecretKey";
        public const string Meeza3DSClientId = "Meeza3DSClientId";
        public const string QrLightBoxUrl = "QrLightBoxUrl";
    }
}
