/*
 * Messages for a bank's merchant admin to register a merchant and its terminals.
 * RegisterMerchantReq holds the merchant's identity, contacts, settlement account and limits, and
 * for each gateway an Enabled flag with the account values that gateway needs; RegisterMerchantRes
 * returns the new merchant and terminal ids, an approval pipeline id and a merchant secure key.
 * RegisterTerminalReq names the admin, the terminal type and its settings, including the VPOS
 * options, and RegisterTerminalRes returns the terminal id, node and primary merchant. Both
 * requests derive from PayLinkRequestBase and both responses from PayLinkResponseBase; the classes
 * hold data only and check nothing.
 */
namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A bank's merchant admin registers a merchant, with the gateway accounts it asks for.</summary>
    public class RegisterMerchantReq : PayLinkRequestBase
    {
        public int BankId { get; set; }
        public string BankMerchantAdminUserName { get; set; }
        /// <summary>
        /// GroupId, CategoryCodeId, StateId and CountryId are nullable, so null means not given,
        /// which is distinct from id 0.
        /// </summary>
        public int? GroupId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantNameAr { get; set; }
        public string FullName { get; set; }
        public int? CategoryCodeId { get; set; }
        public int? StateId { get; set; }
        public int? CountryId { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ContactPersonMobile { get; set; }
        public string ContactPersonName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// A nullable bool, so it has three states: true, false, and not given.
        /// </summary>
        public bool? MerchantUserCanRefund { get; set; }
        public bool IsRegisterUserByMobileNumber { get; set; }
        /// <summary>
        /// IsAggregator, AggregatorId and ParentMerchantId are independent fields; nothing here
        /// ties the ids to the flag.
        /// </summary>
        public bool IsAggregator { get; set; }
        public long? AggregatorId { get; set; }
        public long? ParentMerchantId { get; set; }
        public string AcquirerMerchantId { get; set; }
        public string CommercialRegistrationNo { get; set; }
        /// <summary>
        /// SettlementAccountType is a plain int with no enum, so unset arrives as 0.
        /// </summary>
        public int SettlementAccountType { get; set; }
        public string AccountNumber { get; set; }
        public int? SettlementCurrency { get; set; }
        /// <summary>
        /// Each limit is nullable, so null leaves that limit unset, which is not a limit of 0;
        /// nothing here checks that the minimum is below the maximum or the daily limit below the
        /// monthly one.
        /// </summary>
        public decimal? SVAMaxBalanceLimit { get; set; }
        public decimal? MinTransactionAmount { get; set; }
        public decimal? DailyLimitAmount { get; set; }
        public decimal? MonthlyLimitAmount { get; set; }
        public int? MaxTransactionCountPerDay { get; set; }
        public decimal? MaxTransactionAmount { get; set; }
        public bool IsMoMoPay { get; set; }
        public string MoMoPayMobileNumber { get; set; }
        public bool IsmVisaEnabled { get; set; }
        public bool IsSetmVisaBinRange { get; set; }
        /// <summary>
        /// Each gateway group pairs an Enabled flag with its account fields; the fields are plain
        /// strings with no check that they are filled when the flag is true.
        /// </summary>
        public bool MiGSEnabled { get; set; }
        /// <summary>
        /// The auth-capture flags of MiGS, MPGS and EPG are nullable, but
        /// CyberSourceEnableAuthCapture is a plain bool and so is always true or false.
        /// </summary>
        public bool? MiGSEnableAuthCapture { get; set; }
        /// <summary>
        /// These strings carry the gateway's user, access code, password and hash key as given, so
        /// any copy of the request holds them too.
        /// </summary>
        public string MiGSAMAUser { get; set; }
        public string MiGSAMAAccessCode { get; set; }
        public string MiGSAMAMerchantID { get; set; }
        public string MiGSAMAPassword { get; set; }
        public string MiGSAMASecretHashKey { get; set; }
        public bool MPGSEnabled { get; set; }
        public bool? MPGSEnableAuthCapture { get; set; }
        public string MPGSMerchantName { get; set; }
        public string MPGSUserName { get; set; }
        public string MPGSPassword { get; set; }
        public string MPGSURL { get; set; }
        public bool EPGEnabled { get; set; }
        public bool? EPGEnableAuthCapture { get; set; }
        public string EPGCustomer { get; set; }
        public string EPGUserName { get; set; }
        public string EPGPassword { get; set; }
        public bool CyberSourceEnabled { get; set; }
        public bool CyberSourceEnableAuthCapture { get; set; }
        public string CyberSourceFingerPrintOrgId { get; set; }
        public string CyberSourceKeyId { get; set; }
        public string CyberSourceMerchantId { get; set; }
        public string CyberSourceSamsungPayServiceId { get; set; }
        public string CyberSourceSecretKey { get; set; }
        public bool UPGEnabled { get; set; }
        /// <summary>
        /// UPGMerchantId is a long while UPGWebTerminalId is a string.
        /// </summary>
        public long UPGMerchantId { get; set; }
        public string UPGWebTerminalId { get; set; }
        public string UPGSecretKey { get; set; }
        public string UPGSecureKey { get; set; }
        /// <summary>
        /// The only nullable UPG flag; the other UPG flags default to false when unset.
        /// </summary>
        public bool? UPGDigitalQREnabled { get; set; }
        public bool UPGmVisaEnabled { get; set; }
        public bool UPGMeezaDigitalEnabled { get; set; }
        public string UPGDigitalQRTerminalID { get; set; }
        public string UPGMerchantIdMeezaDigital { get; set; }
        public bool InvoiceCloudEnabled { get; set; }
        public bool PayLinkEnabled { get; set; }
        public string MerchantPayLinkUrl { get; set; }
        public bool EnableTermsAndConditions { get; set; }
        public bool Enforce3DSEnabled { get; set; }
        /// <summary>
        /// Nullable, unlike Enforce3DSEnabled beside it.
        /// </summary>
        public bool? DeclineNot3DSecureEnabled { get; set; }
        public bool MerchantAppEnabled { get; set; }
        public bool YallaPayEnabled { get; set; }
        public bool ManualSettlementEnabled { get; set; }
        public bool MobileSDKEnabled { get; set; }
        public bool CloudNotificationEnabled { get; set; }
        /// <summary>
        /// CloudNotificationURL and CloudNotificationSecretKey are strings with no link to
        /// CloudNotificationEnabled enforced here.
        /// </summary>
        public string CloudNotificationURL { get; set; }
        public string CloudNotificationSecretKey { get; set; }
    }

    public class RegisterMerchantRes : PayLinkResponseBase
    {
        /// <summary>
        /// MerchantId and TerminalId are strings here, while RegisterTerminalRes returns TerminalId
        /// as a decimal.
        /// </summary>
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string ApprovalPipelineId { get; set; }
        /// <summary>
        /// Returned to the caller as a plain string.
        /// </summary>
        public string DecryptedMerchantSecureKey { get; set; }
    }

    /// <summary>A bank's merchant admin registers a terminal (1 Web, 2 DigitalQR, 3 mPOS, 4 POS, 5 VirtualPOS) for a merchant.</summary>
    public class RegisterTerminalReq : PayLinkRequestBase
    {
        public string BankMerchantAdminUserName { get; set; }
        public int? ClientId { get; set; }
        /// <summary>
        /// A plain int, so any value outside the listed codes passes through unchecked.
        /// </summary>
        public int TerminalType { get; set; }
        public string TerminalName { get; set; }
        public string MerchantAcquiringID { get; set; }
        public string TerminalAcquiringID { get; set; }
        public string BranchCode { get; set; }
        public bool CardEnabled { get; set; }
        /// <summary>
        /// Spelled mVisaEnabled here but IsmVisaEnabled in RegisterMerchantReq.
        /// </summary>
        public bool mVisaEnabled { get; set; }
        public bool MeezaDigitalEnabled { get; set; }
        public string DigitalTerminalQRId { get; set; }
        public string WebTerminalDomain { get; set; }
        public string UserFullName { get; set; }
        public string UserMobileNumber { get; set; }
        public string UserEmail { get; set; }
        /// <summary>1 SMS, 2 e-mail, 3 both, 4 none.</summary>
        public string NotificationMethod { get; set; }
        public string UserNameType { get; set; }
        public string TerminalSerial { get; set; }
        public string TemplateName { get; set; }
        public string AppVersionNo { get; set; }
        /// <summary>
        /// The VPOS tab and language settings are strings with no format fixed here; nothing ties
        /// the default tab or language to the available ones.
        /// </summary>
        public string VPOSAvailableTabs { get; set; }
        public string VPOSDefaultTab { get; set; }
        public string VPOSLanguageOption { get; set; }
        public string VPOSDefaultLanguage { get; set; }
        public bool VPOSManualEntryEnabled { get; set; }
        public bool VPOSForce3DSEnabled { get; set; }
        public bool VPOSRefundEnabled { get; set; }
        public bool VPOSNFCEnabled { get; set; }
        public bool VPOSPayLinkEnabled { get; set; }
        public bool VPOSQREnabled { get; set; }
        public bool VPOSVASEnabled { get; set; }
        public bool VPOSVoidEnabled { get; set; }
        public bool VPOSYallaServicesEnabled { get; set; }
        public bool VPOSIsPresent { get; set; }
    }

    public class RegisterTerminalRes : PayLinkResponseBase
    {
        /// <summary>
        /// TerminalId is a decimal and NodeId an int.
        /// </summary>
        public decimal TerminalId { get; set; }
        public int NodeId { get; set; }
        public string PrimaryMerchantId { get; set; }
        public string PrimaryMerchantName { get; set; }
        public string TerminalUserName { get; set; }
    }
}
