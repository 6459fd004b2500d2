/*
 * Sets a new password without knowing the old one. After checking the user and that both entries
 * match, it resets through a token generated on the spot and stores the new hash in the password
 * history. It then sets ForceChangePassword and sends the user name and new password by SMS or
 * e-mail.
 */
using Common.Constants;
using Common.Message.UserMessages;
using Framework.Core;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using WebMatrix.WebData;

namespace SOLRANEX.UserManagement
{
    /// <summary>Sets a user's new password and tells the user by SMS or e-mail.</summary>
    public class ResetPassword : CubeOperationBase<ResetPasswordReq, ResetPasswordRes>
    {
        protected override void Execute(ResetPasswordReq requestParameter, ResetPasswordRes responseParameter)
        {
            var user = UserProfileDBHelper.GetUserProfile(requestParameter.UserId, false);
            if (user == null || requestParameter.NewPassword != requestParameter.ConfirmPassword
                || !WebSecurity.ResetPassword(WebSecurity.GeneratePasswordResetToken(user.UserName), requestParameter.NewPassword))
            {
                // Any failed check, or a reset that WebSecurity refuses, returns with no error
                // added and Success unset.
                return;
            }
            UserPasswordHistoryDBHelper.Save(user.UserId, MemebrshipManager.GenerateHashedSHA256(requestParameter.NewPassword));
            user.ForceChangePassword = true;
            UserProfileDBHelper.SaveUserProfile(user);

            string text = string.Format(GetNotificationMessage("ResetPasswordText", RequestLanguage), user.UserName, requestParameter.NewPassword);
            // SMS takes precedence. Any NotificationMethod other than SMS or EMail sends nothing,
            // yet Success is still set.
            if (requestParameter.NotificationMethod == (int)NotificationMethodTypes.SMS)
            {
                responseParameter.IsSendSMS = SmsCommunicator.Instance.Send(user.Phone, text);
            }
            else if (requestParameter.NotificationMethod == (int)NotificationMethodTypes.EMail)
            {
                responseParameter.IsSendEmail = SendEmail(user.Email, GetNotificationMessage("ResetPasswordSubject", RequestLanguage), text, false, null);
            }
            responseParameter.Success = ThreeState.True;
        }
    }
}
