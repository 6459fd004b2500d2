/*
 * Declares identity messages for registering a user with a role, logging in with merchant and
 * terminal ids, checking a token, checking whether a merchant is registered and resetting a
 * password.
 */
using Common.Constants;

namespace Common.Message.IntegrationMessages.Identity
{
    public class RegisterRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public RolesEnum RoleType { get; set; }
    }

    public class UserLoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
    }

    public class CheckTokenRequest
    {
        public string AuthToken { get; set; }
    }

    public class CheckMerchantIsRegisterRequest
    {
        public string UserName { get; set; }
    }

    public class CheckMerchantIsRegisterResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Success tells whether the check ran and IsRegister gives its answer, so a failed check
        /// and an unregistered merchant both leave IsRegister false.
        /// </summary>
        public bool IsRegister { get; set; }
    }

    public class ResetPasswordRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ResetPasswordRes
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
