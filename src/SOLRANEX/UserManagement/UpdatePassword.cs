/*
 * Changes a password through three checks in order, each adding one localized error and stopping
 * when it fails: the user exists, the new password's SHA-256 hash is not in that user's history,
 * and WebSecurity accepts the old password. Only then is the hash added to the history and
 * ForceChangePassword cleared, the flag that ResetPassword sets.
 */
using Common.Message.UserMessages;
using Framework.Core;
using Framework.Definitions;
using SOLRANEX.DBHelper;
using WebMatrix.WebData;

namespace SOLRANEX.UserManagement
{
    /// <summary>Changes a user's password after checking the old one; a password used before is refused.</summary>
    public class UpdatePassword : CubeOperationBase<UpdatePasswordReq, UpdatePasswordRes>
    {
        protected override void Execute(UpdatePasswordReq requestParameter, UpdatePasswordRes responseParameter)
        {
            var user = UserProfileDBHelper.GetUserProfile(requestParameter.UserId, false);
            string newPasswordHashed = MemebrshipManager.GenerateHashedSHA256(requestParameter.NewPassword);
            if (user == null)
            {
                responseParameter.Errors.Add(GetErrorMessage(Common.Constants.ErrorMessagesEnum.UserNotExist, requestParameter.CubeLang));
            }
            else if (MemebrshipManager.IsNewPasswordExistInPasswordsHistory(newPasswordHashed, user.UserId))
            {
                responseParameter.Errors.Add(GetErrorMessage(Common.Constants.ErrorMessagesEnum.PasswordUsedBefore, requestParameter.CubeLang));
            }
            else if (!WebSecurity.ChangePassword(user.UserName, requestParameter.OldPassword, requestParameter.NewPassword))
            {
                responseParameter.Errors.Add(GetErrorMessage(Common.Constants.ErrorMessagesEnum.InvalidOldPassword, requestParameter.CubeLang));
            }
            else
            {
                UserPasswordHistoryDBHelper.Save(user.UserId, newPasswordHashed);
                user.ForceChangePassword = false;
                UserProfileDBHelper.SaveUserProfile(user);
                responseParameter.Success = SuccessEnum.Success;
            }
        }
    }
}
