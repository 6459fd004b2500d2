/*
 * Messages the pay page uses: fetching a merchant's details and settings before the page is shown,
 * and checking which payment method applies to an amount. FetchMerchantDetailsReq derives from
 * nothing and carries its own SecureHash, while the other request and both responses derive from
 * the PayLink base classes. FetchMerchantDetailsRes is mostly flags for the gateways and payment
 * options the merchant has open, plus names, keys and bank configuration. CheckPaymentMethodReq
 * can carry a MoMo Pay split as a list of sub-merchant parts, and CheckPaymentMethodRes answers
 * with the method and whether the merchant, terminal or sub-merchants are active.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>The pay page's bootstrap: signed with the terminal secret key (or the PWMS key when ClientId is set).</summary>
    public class FetchMerchantDetailsReq
    {
        /// <summary>
        /// MerchantId is a decimal here while TerminalId is a long.
        /// </summary>
        public decimal MerchantId { get; set; }
        public long TerminalId { get; set; }
        public bool IsQRLink { get; set; }
        public int? ClientId { get; set; }
        public string SecureHash { get; set; }
    }

    public class FetchMerchantDetailsRes : PayLinkResponseBase
    {
        public bool IsAllowPayByPoint { get; set; }
        public bool IsMeeza { get; set; }
        public bool IsNPG { get; set; }
        public bool IsMiGS { get; set; }
        public bool IsMPGS { get; set; }
        public bool IsCyberSource { get; set; }
        public bool IsTokenized { get; set; }
        public bool IsApplePay { get; set; }
        public string ApplePayInternalMerchantIdentifier { get; set; }
        public bool IsEPG { get; set; }
        public bool IsPayLink { get; set; }
        public bool Enforce3DSecure { get; set; }
        public string MerchantName { get; set; }
        public string MerchantCategoryCode { get; set; }
        public string CountryCode { get; set; }
        public int Status { get; set; }
        public string TermsAndConditions { get; set; }
        public bool TermsAndConditionsEnabled { get; set; }
        public bool IsSVA { get; set; }
        /// <summary>
        /// MerchantSecureKey is returned as a plain string in this answer, so anything that logs or
        /// caches the response holds it too.
        /// </summary>
        public string MerchantSecureKey { get; set; }
        public bool IsLBAnonymousSecureHashVersionTwo { get; set; }
        public string Address { get; set; }
        public string MerchantPayLinkUrl { get; set; }
        public string EmailSenderAddress { get; set; }
        public string SMSSenderName { get; set; }
        /// <summary>
        /// BankConfiguration is a reference type from Common.DbPropertyLayer and is null until set.
        /// </summary>
        public BankConfiguration BankConfiguration { get; set; }
        public string MerchantBankLogo { get; set; }
        public string MerchantCity { get; set; }
        public bool IsCard { get; set; }
        public string TerminalPublicKey { get; set; }
        public int? TerminalTypeId { get; set; }
        public bool IsTahweel { get; set; }
        public bool IsAllowM2M { get; set; }
        public bool IsSubAgg { get; set; }
        public bool IsmVisa { get; set; }
        public string CyberSourceFingerPrintUrl { get; set; }
        public bool IsAllowSamsungPay { get; set; }
        public string AggregatorId { get; set; }
        /// <summary>
        /// DefaultWebTerminalId and DefaultCurrency are non-nullable, so an unset value arrives as
        /// 0.
        /// </summary>
        public long DefaultWebTerminalId { get; set; }
        public int DefaultCurrency { get; set; }
    }

    public class CheckPaymentMethodReq : PayLinkRequestBase
    {
        public bool IsQRUniOrder { get; set; }
        /// <summary>The order amount, in major units.</summary>
        public string Amount { get; set; }
        /// <summary>Totals of the split payment, in minor units.</summary>
        public decimal TotalCommissionAmount { get; set; }
        /// <summary>
        /// Like TotalCommissionAmount, a total in minor units, while each MomoPaySubMerchantData
        /// gives its LogisticFees and Discount in major units; for a currency with two decimals,
        /// parts of 1.50 and 2.25 add up to 3.75, which is 375 here.
        /// </summary>
        public decimal TotalLogisticFees { get; set; }
        public decimal TotalDiscounts { get; set; }
        public string PaymentMobileNumber { get; set; }
        /// <summary>
        /// Null unless a split is sent, and its SubMerchantsData list can be null too, so readers
        /// check both levels.
        /// </summary>
        public MomoPaySubMerchantsData MomoPaySubMerchantsData { get; set; }
    }

    public class MomoPaySubMerchantsData
    {
        public List<MomoPaySubMerchantData> SubMerchantsData { get; set; }
    }

    /// <summary>One sub-merchant's part of a MoMo Pay split payment, in major units.</summary>
    public class MomoPaySubMerchantData
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public decimal Amount { get; set; }
        public decimal DeliveryAmount { get; set; }
        public decimal LogisticFees { get; set; }
        public decimal Discount { get; set; }
        public decimal CommissionAmount { get; set; }
    }

    public class CheckPaymentMethodRes : PayLinkResponseBase
    {
        /// <summary>
        /// The first three flags report the outcome of the checks: inactive merchant or terminal,
        /// an invalid points amount, and whether the MoMo Pay sub-merchants are active.
        /// </summary>
        public bool IsMerchantOrTerminalInactive { get; set; }
        public bool InvalidPtsAmount { get; set; }
        public bool IsMomoPaySubMerchantsActive { get; set; }
        public string BankUSSD { get; set; }
        public bool IsmVisa { get; set; }
        public bool IsTahweel { get; set; }
        public bool IsMoMoPay { get; set; }
        /// <summary>
        /// PaymentMethod is the PLPaymentMethod enum, the method the check settled on.
        /// </summary>
        public PLPaymentMethod PaymentMethod { get; set; }
        public string MerchantBankLogo { get; set; }
        public string MerchantBankLightBoxLogo { get; set; }
        public string MerchantName { get; set; }
        public string TerminalPublicKey { get; set; }
        public bool IsValidPayByCardFromWeb { get; set; }
        public bool Is3DS { get; set; }
        public bool IsBenefit { get; set; }
        public string MerchantCurrency { get; set; }
        public bool IsAnonymousSecureHash { get; set; }
        public bool IsAnonymousSecureHashVersionTwo { get; set; }
        /// <summary>
        /// Carries the merchant secure key as a string, as FetchMerchantDetailsRes does.
        /// </summary>
        public string MerchantSecureKey { get; set; }
        public string MomoAccountNumber { get; set; }
        public string PaymentMobileNumber { get; set; }
        public string Domain { get; set; }
        public bool IsPayOnDelivery { get; set; }
        public string MerchantLogo { get; set; }
    }
}
