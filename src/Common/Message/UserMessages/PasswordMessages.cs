/*
 * Password messages: an update carries the old and new password with a CUBELang language, and a
 * reset carries the new password twice with an optional notification method.
 */
using Common.Constants;

namespace Common.Message.UserMessages
{
    public class UpdatePasswordReq
    {
        public int UserId { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public CUBELang CubeLang { get; set; }
    }

    public class UpdatePasswordRes : ResponseBase
    {
    }

    /// <summary>Sets a user's new password and sends it by SMS or e-mail (NotificationMethodTypes).</summary>
    public class ResetPasswordReq
    {
        public int UserId { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public int? NotificationMethod { get; set; }
    }

    public class ResetPasswordRes
    {
        /// <summary>
        /// Success starts as ThreeState.False, so an unfilled response reports failure; IsSendEmail
        /// and IsSendSMS are independent flags.
        /// </summary>
        public ThreeState Success { get; set; } = ThreeState.False;
        public bool IsSendEmail { get; set; }
        public bool IsSendSMS { get; set; }
    }
}
