/*
 * Holds the reference and lookup rows shared across the service: countries and states, banks with
 * their per-bank feature switches, currencies, response-code texts, exchange rates, app versions,
 * bilingual texts, configuration rows and survey questions. All are bare rows, except that
 * SysConfiguration adds read-only aliases.
 */
namespace Common.DbPropertyLayer
{
    public class Country
    {
        public int Id { get; set; }
        public string Iso { get; set; }
        public string Name { get; set; }
        public string PhoneCode { get; set; }
    }

    public class State
    {
        public int Id { get; set; }
        /// <summary>
        /// A state points to its Country through CountryId.
        /// </summary>
        public int CountryId { get; set; }
        public string Name { get; set; }
    }

    public class Bank
    {
        public int BankId { get; set; }
        public string BankName { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Logo holds raw bytes and stays null until set.
        /// </summary>
        public byte[] Logo { get; set; }
    }

    public class BankConfiguration
    {
        /// <summary>
        /// Each bool is a separate switch for the bank. Some come in pairs, such as
        /// Ecommerce_ICS_IsMiGS and Ecommerce_ICS_IsBankHost, and nothing here stops both of a pair
        /// from being true.
        /// </summary>
        public int BankId { get; set; }
        public bool IsEcommerce { get; set; }
        public bool IsPos { get; set; }
        public bool IsMerchantApp { get; set; }
        public bool IsBenefit { get; set; }
        public bool VPOSEnabled { get; set; }
        /// <summary>
        /// A null value here means no host is set for points or for notifications.
        /// </summary>
        public int? HostRefIdForPoints { get; set; }
        public int? HostRefIdForNotification { get; set; }
        public bool IsDigQR { get; set; }
        public bool DigQR_IsTahweel { get; set; }
        public bool DigQR_IsmVisa { get; set; }
        public bool AutoResetPassword { get; set; }
        public bool IsEcommerce_ICS { get; set; }
        public bool IsEcommerce_NPS { get; set; }
        public bool IsEcommerce_NPG { get; set; }
        public bool YallaPay { get; set; }
        public string USSD { get; set; }
        public byte[] LightBoxLogo { get; set; }
        public string mVisaBin { get; set; }
        public bool IsRegisterMerchantWithoutApprovalPipeline { get; set; }
        public bool Ecommerce_ICS_IsMiGS { get; set; }
        public bool Ecommerce_ICS_IsBankHost { get; set; }
        public bool Pos_ICS_IsMiGS { get; set; }
        public bool Pos_ICS_IsBankHost { get; set; }
        public bool IsPos_ICS { get; set; }
        public bool IsApplePay { get; set; }
        public string DomainNames { get; set; }
        public string EncryptTo { get; set; }
        public string PartnerMerchantName { get; set; }
        public string NPGECommerceAcquirerCode { get; set; }
        public bool EnableMomoQRGenerator { get; set; }
        /// <summary>Whether the bank routes its merchants' domestic card transactions through its domestic host.</summary>
        public bool DomesticRoute { get; set; }
    }

    public class Currency
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Describtion { get; set; }
        public string DescriptionAr { get; set; }
        /// <summary>
        /// DecimalPlace turns minor units into major ones: with 2, an amount of 1999 is 19.99.
        /// </summary>
        public int DecimalPlace { get; set; }
    }

    /// <summary>The text of a transaction response (action) code.</summary>
    public class TransactionResponse
    {
        /// <summary>
        /// Code is a string, so a code such as "05" keeps its leading zero.
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }
        public string DescriptionAr { get; set; }
    }

    public class ExchangeRate
    {
        public long Id { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Rate is a decimal, so conversions keep exact base-10 digits.
        /// </summary>
        public decimal Rate { get; set; }
    }

    public class AppVersion
    {
        public string ProductId { get; set; }
        /// <summary>
        /// VersionNo is text, and comparing it as a string puts "10" before "9", so ordering
        /// versions needs parsing.
        /// </summary>
        public string VersionNo { get; set; }
        public bool ForceUpdate { get; set; }
    }

    public class ProductInfo
    {
        public int SystemMode { get; set; }
    }

    /// <summary>A text shown to callers, by key, in English and Arabic.</summary>
    public class ErrorMessage
    {
        /// <summary>
        /// Name is the lookup key, and MessageEn and MessageAr hold the same text in two languages.
        /// Because NotificationMessage derives from this class, code written for an ErrorMessage
        /// also accepts a NotificationMessage.
        /// </summary>
        public string Name { get; set; }
        public string MessageEn { get; set; }
        public string MessageAr { get; set; }
    }

    /// <summary>A text sent to users (SMS, e-mail, push), by key, in English and Arabic.</summary>
    public class NotificationMessage : ErrorMessage
    {
    }

    public class SysConfiguration
    {
        public string Name { get; set; }
        /// <summary>
        /// BankId is nullable, so the same Name can exist both for a bank and with no bank.
        /// </summary>
        public int? BankId { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// ParamValue and ParamKey are read-only aliases of Value and Name, not separate storage,
        /// so setting Value or Name changes what they return.
        /// </summary>
        public string ParamValue
        {
            get { return Value; }
        }

        public string ParamKey
        {
            get { return Name; }
        }
    }

    public class SurveyQuestion
    {
        public int Id { get; set; }
        public string QuestionEn { get; set; }
        public string QuestionAr { get; set; }
    }
}
