/*
 * Changes a user's password after checking the old one, tracking failed attempts.
 * CheckRequiredFields decrypts both passwords into the two instance fields and checks the new
 * one's format. ExecuteInternal reads those fields, so it depends on CheckRequiredFields having
 * run first on the same instance. ExecuteInternal confirms the user belongs to the request's
 * merchant, directly or through its terminal node. It then checks the old password with
 * Membership, and either counts a failed try (blocking the user at the configured limit) or hands
 * the change to the UpdatePassword operation.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.UserMessages;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.UserManagement;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Security;

namespace SOLRANEX.PayLinkManagement
{
    public class ForceUpdatePassword<T, R> : PayLinkOperationBase<T, R>
        where T : ForceUpdatePasswordReq, new()
        where R : ForceUpdatePasswordRes, new()
    {
        /// <summary>
        /// Key passed to _3DesEncryption.Decrypt for requests whose Version is not 2.
        /// </summary>
        private const string PasswordKey3Des = "<3DES_PASSWORD_KEY>";

        /// <summary>
        /// Decrypted plain-text passwords, set in CheckRequiredFields and read in ExecuteInternal;
        /// they stay empty when NewPassword is blank.
        /// </summary>
        string oldPassword = string.Empty;
        string newPassword = string.Empty;

        protected override void CheckRequiredFields(T requestParameter)
        {
            if (requestParameter.UserId <= 0)
            {
                errors.Add(MwServerConstants.UserId);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.OldPassword))
            {
                errors.Add(MwServerConstants.OldPassword);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.NewPassword))
            {
                errors.Add(MwServerConstants.NewPassword);
            }
            else
            {
                // Version 2 selects AesGcm256; any other Version value, including zero, falls back
                // to 3DES with the key above.
                oldPassword = requestParameter.Version == 2 ? AesGcm256.decrypt(requestParameter.OldPassword) : _3DesEncryption.Decrypt(requestParameter.OldPassword, PasswordKey3Des, true);
                newPassword = requestParameter.Version == 2 ? AesGcm256.decrypt(requestParameter.NewPassword) : _3DesEncryption.Decrypt(requestParameter.NewPassword, PasswordKey3Des, true);
                // Ascending or descending three-digit runs that the new password may not contain
                // anywhere.
                Regex sequentialDigitsRegex = new Regex("(012|123|234|345|456|567|678|789|210|321|432|654|765|876|987)");

                // The new password must be exactly six characters, parse as an int, and contain
                // none of the runs. For example, "482913" passes, "123987" fails on "123", and
                // "12a456" fails the parse.
                if (!(newPassword.Length == 6 && int.TryParse(newPassword, out _)) || sequentialDigitsRegex.Match(newPassword).Success)
                {
                    errors.Add(MwServerConstants.InvalidNewPassword);
                }
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The user is loaded by UserId, while the merchant is loaded separately from
            // MerchantId, so the code below must prove they belong together.
            UserProfile currentUser = UserProfileDBHelper.GetUserProfile(requestParameter.UserId, false);
            var merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);
            // Only the four merchant-side user types may use this operation; other users get the
            // same message as a missing user.
            if (currentUser == null || (currentUser.UserType != SystemUserType.Merchant.ToString()
                        && currentUser.UserType != SystemUserType.MerchantAdmin.ToString()
                        && currentUser.UserType != SystemUserType.MarketingUser.ToString()
                        && currentUser.UserType != SystemUserType.MarketingAgent.ToString()))
            {
                responseParameter.Message = "User isn't exists at the system ";
            }
            else
            {
                // A null MerchantRefId on the user becomes -1, which forces the terminal-node
                // check unless it matches the merchant.
                if (merchant.MerchantRefId != (currentUser.MerchantRefId ?? -1))
                {
                    if (currentUser.TerminalNodeId == null)
                        throw new SOLRANEXSystemException("Username is not related to this merchant");

                    var terminals = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId((int)currentUser.TerminalNodeId);

                    // Fallback link: among the terminal merchants for the user's node, the entry
                    // with the same NodeId must carry the merchant's MerchantRefId. A missing
                    // entry yields null, which never equals it.
                    if (terminals == null ||
                        merchant.MerchantRefId != terminals.FirstOrDefault(x => x.NodeId == currentUser.TerminalNodeId)?.MerchantRefId)
                        throw new SOLRANEXSystemException("Username is not related to this merchant");
                }

                // Checks the decrypted old password against the membership store before any change
                // is made.
                var success = Membership.ValidateUser(currentUser.UserName, oldPassword);

                if (!success)
                {
                    string errMessage = GetErrorMessage(ErrorMessagesEnum.InvalidOldPassword);

                    int tc = Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LoginTrialsNumber));
                    LoginTrial lgTrial = LoginTrialsDBHelper.GetLoginTrialByUserId(currentUser.UserId);
                    // Each wrong old password adds one to the stored trial count and stamps the
                    // time before the limit is checked.
                    lgTrial.TrialCount += 1;
                    lgTrial.LastLoginDate = DateTime.Now;
                    LoginTrialsDBHelper.SaveLoginTrial(lgTrial);

                    // With a configured limit of 3 and a stored count of 2, this failure raises
                    // the count to 3, so the user is blocked and IsBlocked is set.
                    if (lgTrial.TrialCount >= tc)
                    {
                        currentUser.Status = (int)UserProfileStatus.Blocked;
                        UserProfileDBHelper.SaveUserProfile(currentUser);
                        errMessage = GetErrorMessage(ErrorMessagesEnum.LoginFailedExceededTrialsNumber);
                        responseParameter.IsBlocked = true;
                    }

                    responseParameter.Message = errMessage;
                }
                else
                {
                    // The actual change is delegated to the UpdatePassword operation. It is given
                    // the already-decrypted passwords and the caller's language, with
                    // AllowAnonymous set on it.
                    var updatePasswordRequest = new UpdatePassword()
                    {
                        AllowAnonymous = true
                    };

                    var updatePasswordResponse = updatePasswordRequest.ExecuteOperation(new UpdatePasswordReq()
                    {
                        UserId = requestParameter.UserId,
                        OldPassword = oldPassword,
                        NewPassword = newPassword,
                        CubeLang = RequestLanguage
                    });

                    // Success is set only when the delegated operation reports SuccessEnum.Yes. A
                    // failure with no errors leaves Message untouched.
                    if (updatePasswordResponse.Success != Framework.Definitions.SuccessEnum.Yes)
                    {
                        if (updatePasswordResponse.Errors != null && updatePasswordResponse.Errors.Any())
                        {
                            responseParameter.Message = string.Join(",", updatePasswordResponse.Errors.ToArray());
                        }
                    }
                    else
                        responseParameter.Success = true;
                }
            }
        }
    }
}
