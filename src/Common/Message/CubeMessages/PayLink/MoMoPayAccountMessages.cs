/*
 * Handles account exchanges of the MoMo Pay portal: login, registration, token check, a check of
 * whether a mobile number is registered, and a password reset in steps. MoMoPayResetPasswordReq
 * starts the authorization and returns a ReferenceNumber. MoMoPayGetMerchantInfoReq and
 * MoMoPayDoResetPasswordReq then send that reference with the same MobileNumber. Login and
 * registration return an AuthToken, which CheckTokenReq later checks, getting back the merchant,
 * terminal and user name. None of these requests derive from PayLinkRequestBase.
 */
using Common.Constants;
using Common.Message.IntegrationMessages.MOMOPay;

namespace Common.Message.CubeMessages.PayLink
{
    /// <summary>A MoMo Pay portal login; Password is AES-GCM encrypted, ClearPassword plain.</summary>
    public class AccountLoginReq
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ClearPassword { get; set; }
    }

    public class AccountLoginRes : PayLinkResponseBase
    {
        public string AuthToken { get; set; }
        public string Role { get; set; }
        public string Name { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
    }

    public class AccountRegisterReq
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Carries the same pair of password forms as AccountLoginReq.
        /// </summary>
        public string ClearPassword { get; set; }
        /// <summary>
        /// An enum in the request, while the replies return Role as a string.
        /// </summary>
        public RolesEnum RoleType { get; set; }
    }

    public class AccountRegisterRes : PayLinkResponseBase
    {
        public string AuthToken { get; set; }
        public string Role { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The identity server's reply to a registration.</summary>
    public class RegisterRes : AccountRegisterRes
    {
    }

    public class CheckTokenReq
    {
        public string AuthToken { get; set; }
    }

    public class CheckTokenRes : PayLinkResponseBase
    {
        /// <summary>
        /// Only when this is true do the merchant, terminal and user name describe the token's
        /// owner.
        /// </summary>
        public bool IsValid { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string UserName { get; set; }
    }

    public class MOMOPayCheckMerchantIsRegisterReq
    {
        public string MobileNumber { get; set; }
    }

    public class MOMOPayCheckMerchantIsRegisterRes : PayLinkResponseBase
    {
        public bool IsRegister { get; set; }
    }

    /// <summary>Starts the MTN MoMo authorization that lets the owner of a mobile number reset the password.</summary>
    public class MoMoPayResetPasswordReq
    {
        public string MobileNumber { get; set; }
        public string FBToken { get; set; }
        /// <summary>
        /// CallBackURL and Environment are plain strings passed with the start of the
        /// authorization.
        /// </summary>
        public string CallBackURL { get; set; }
        public string Environment { get; set; }
    }

    public class MoMoPayResetPasswordRes : PayLinkResponseBase
    {
        public string ReferenceNumber { get; set; }
    }

    /// <summary>Sets the new password (AES-GCM encrypted) under the reference of an authorization.</summary>
    public class MoMoPayDoResetPasswordReq
    {
        public string MobileNumber { get; set; }
        public string ReferenceNumber { get; set; }
        public string Password { get; set; }
    }

    public class MoMoPayDoResetPasswordRes : PayLinkResponseBase
    {
    }

    public class MoMoPayGetMerchantInfoReq
    {
        public string MobileNumber { get; set; }
        public string ReferenceNumber { get; set; }
    }

    public class MoMoPayGetMerchantInfoRes : PayLinkResponseBase
    {
        /// <summary>
        /// The userinfo reply found for the mobile number and reference, kept as the integration
        /// type oauth2V1UserinfoRes.
        /// </summary>
        public oauth2V1UserinfoRes MerchantData { get; set; }
    }
}
