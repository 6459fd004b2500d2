/*
 * Holds the merchant app's login exchange. LoginReq carries the credentials, the client time, a
 * version and the push token. LoginRes returns the session tokens, the primary merchant and
 * digital-QR terminal, and the terminals both as plain ids and as TerminalWithType and
 * VposTerminalConfig records. It also returns the enabled payment features, the currency with its
 * decimal places, channel lookups in three forms and survey questions. LoginReq, unlike most
 * requests, does not derive from PayLinkRequestBase.
 */
using Common.DbPropertyLayer;
using Common.Message.LookupMessages;
using Common.Message.SurveyManagement;
using System.Collections.Generic;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>The merchant app's login; Password is 3DES-encrypted, or AES-GCM when Version is 2.</summary>
    public class LoginReq
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DateTimeLocalTrxn { get; set; }
        /// <summary>
        /// Must match how Password was encrypted. An int left unset is 0, not 2, so the password
        /// would be taken as 3DES.
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// Also stored on UserProfile and replaced later through UpdateTokenReq.
        /// </summary>
        public string FBToken { get; set; }
    }

    public class LoginRes : PayLinkResponseBase
    {
        public string RespCode { get; set; }
        public int UserId { get; set; }
        public string AuthToken { get; set; }
        /// <summary>
        /// Bears the same name as UserProfile.SecureHashKey and is returned with AuthToken.
        /// </summary>
        public string SecureHashKey { get; set; }
        public bool IsFirstLogin { get; set; }
        public bool ForceChangePassword { get; set; }
        public bool IsPrimaryMerchant { get; set; }
        public PrimaryMerchant PrimaryMerchant { get; set; }
        public PrimaryDigQrTerminal DigQrTerminal { get; set; }
        /// <summary>
        /// Terminal ids as plain strings. TerminalWithTypes lists terminals with their type names.
        /// </summary>
        public List<string> Terminals { get; set; }
        public List<TerminalWithType> TerminalWithTypes { get; set; }
        public List<VposTerminalConfig> VposTerminalConfigs { get; set; }
        public bool IsVPOSTerminal { get; set; }
        public bool EnableMoto { get; set; }
        public bool IsCard { get; set; }
        public bool IsPoint { get; set; }
        public bool IsBenefit { get; set; }
        public bool IsTahweel { get; set; }
        public bool IsMVisa { get; set; }
        public bool IsRefundEnabled { get; set; }
        public bool ServicePaymentsEnabled { get; set; }
        public bool Enforce3DSecure { get; set; }
        /// <summary>
        /// Nullable beside the Enforce3DSecure flag, so 3-D Secure may be enforced with no
        /// threshold amount given.
        /// </summary>
        public decimal? AmountEnforce3DS { get; set; }
        public string MPGSMerchantName { get; set; }
        public string MerchantQRLink { get; set; }
        public string StaticIsoQr { get; set; }
        public int CurrencyCode { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNameAR { get; set; }
        public string CurrencyNameEN { get; set; }
        public int DecimalPlace { get; set; }
        /// <summary>
        /// Channels, ChannelsAR and ChannelsEN are three separate Lookup lists. The same pattern
        /// holds for CurrencyName, CurrencyNameAR and CurrencyNameEN.
        /// </summary>
        public List<Lookup> Channels { get; set; }
        public List<Lookup> ChannelsAR { get; set; }
        public List<Lookup> ChannelsEN { get; set; }
        public List<SurveyQuestionData> SurveyQuestions { get; set; }
    }

    /// <summary>
    /// The merchant that owns the terminal, with names in two forms and flags for MVisa, Tahweel,
    /// SVA, M2M, cash-out, aggregator sub-merchant and CyberSource.
    /// </summary>
    public class PrimaryMerchant
    {
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantNameAR { get; set; }
        public string MVisaMerchantId { get; set; }
        public string TahweelParentMobile { get; set; }
        public bool IsSVA { get; set; }
        public bool IsM2MAllowed { get; set; }
        public bool IsAllowCashOut { get; set; }
        public bool IsAggSubMerchant { get; set; }
        public bool IsAllowCyberSource { get; set; }
        public string CyberSourceFingerPrintOrgId { get; set; }
        public string CyberSourceMerchantId { get; set; }
    }

    /// <summary>
    /// NodeId is an int and TerminalId a string, whereas Terminal holds TerminalId as a decimal.
    /// </summary>
    public class PrimaryDigQrTerminal
    {
        public int NodeId { get; set; }
        public string TerminalId { get; set; }
        public string Name { get; set; }
        public string MerchantIdTahweel { get; set; }
        public string MVisaChildMerchantId { get; set; }
    }
}
