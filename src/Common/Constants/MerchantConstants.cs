/*
 * Holds constant texts thrown as exceptions, field names, configuration parameter keys and two
 * secret keys read from appSettings. Both classes are partial, so other declarations may add
 * members to the same classes.
 */
using System.Configuration;

namespace Common.Constants
{
    /// <summary>Texts, field names and keys of the merchant and terminal services.</summary>
    public static partial class MwServerConstants
    {
        public const string InvalidRequestPayLink = "Invalid PayLink request";
        public const string SecureHashError = "Secure hash could not be generated";
        public const string InvalidBankId = "Invalid bank id";
        /// <summary>
        /// From BankId to MerchantReference the values are plain field names.
        /// </summary>
        public const string BankId = "BankId";
        public const string ClientId = "ClientId";
        public const string CardAcceptorIDcode = "CardAcceptorIDcode";
        public const string CardAcceptorTerminalID = "CardAcceptorTerminalID";
        public const string Amount = "Amount";
        public const string MerchantReference = "MerchantReference";
        /// <summary>
        /// Names both fields in one text, so one message reports either one missing.
        /// </summary>
        public const string LBAnonymousData = "Request fields required: SecureHashAnonymous,TransactionDateAnonymous";
        public const string InvalidAnonymousReq = "Invalid anonymous secure hash";
        public const string RequestAlreadyExecuted = "Request already executed";
        public const string InvalidEmailTo = "Email";
        public const string BraroNiaSignupMail = "signup@paylink.example";
        /// <summary>
        /// The texts from here to DiscountMerchantNotExist are those CheckPaymentMethodService
        /// throws when its MoMo Pay checks fail.
        /// </summary>
        public const string InvalidCommissionAmount = "Invalid commission amount";
        public const string InvalidLogisticFees = "Invalid logistic fees";
        public const string InvalidDiscounts = "Invalid discounts";
        public const string NotAlowedForFractionalAmount = "Fractional amounts are not allowed";
        public const string RepeatedMerchants = "A sub-merchant is repeated";
        public const string InvalidMomoPayData = "Invalid MoMo Pay data";
        public const string InvalidDeliveryMerchantForSubMerchant = "The bank has no delivery merchant";
        public const string CommissionMerchantNotExist = "The bank has no commission merchant";
        public const string LogisticMerchantNotExist = "The bank has no logistic fees merchant";
        public const string DiscountMerchantNotExist = "The bank has no discount merchant";
        public const string InvalidGroupId = "Invalid group id";
        public const string BankMerchantAdminUserName = "BankMerchantAdminUserName";
        public const string MerchantName = "MerchantName";
        public const string FullName = "FullName";
        public const string Address1 = "Address1";
        public const string EmailAddress = "Email";
        public const string MerchantCategoryCode = "CategoryCodeId";
        public const string StateId = "StateId";
        /// <summary>
        /// Joins two field names with a comma so one text covers both account fields.
        /// </summary>
        public const string BankAccount = "AccountNumber,SettlementCurrency";
        public const string SVAMaxBalanceLimit = "SVAMaxBalanceLimit";
        public const string SettlementAccount = "SettlementAccountType";
        public const string AggregatorMerchant = "AggregatorId";
        public const string ParentMerchant = "ParentMerchantId";

        /// <summary>The keys that the pay page signs its bootstrap requests with (appSettings).</summary>
        public static readonly string TerminalSecretKey = ConfigurationManager.AppSettings["TerminalSecretKey"];
        /// <summary>
        /// Both keys are read once, when the class is first initialized; a later change in
        /// configuration is not seen by the running process, and a missing key leaves the field
        /// null.
        /// </summary>
        public static readonly string PWMSSecretKey = ConfigurationManager.AppSettings["PWMSSecretKey"];
    }

    public static partial class ConfParameterConstants
    {
        /// <summary>
        /// Keys of per-bank configuration parameters.
        /// </summary>
        public const string SecureHashEnabled = "SecureHashEnabled";
        public const string BankSecretKey = "BankSecretKey";
        public const string MailFrom = "MailFrom";
        public const string ActiveSMSApi = "ActiveSMSApi";
        public const string UpgSetSenderNameByBank = "UpgSetSenderNameByBank";
        public const string UpgSmsSenderName = "UpgSmsSenderName";
        /// <summary>
        /// CheckPaymentMethodService reads this per bank; the text "true", in any case, forbids
        /// fractional amounts.
        /// </summary>
        public const string NotAllowedForPts = "NotAllowedForPts";
        public const string LinkedAppName = "LinkedAppName";
    }
}
