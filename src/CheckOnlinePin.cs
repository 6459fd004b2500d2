/*
 * Checks a user name and password sent with a payment-link request, but only for users that belong
 * to the calling merchant or terminal, and counts failed attempts. CheckRequiredFields records
 * blank fields in the shared errors list. ExecuteInternal then looks up the profile and decrypts
 * the password, with AES-GCM for version 2 and Triple DES otherwise. It validates the password
 * through ASP.NET Membership. Each failure on a matched user raises its stored trial count and
 * blocks the user once the configured limit is reached.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System;
using System.Web.Security;

namespace SOLRANEX.PayLinkManagement
{
    public class CheckOnlinePin<T, R> : PayLinkOperationBase<T, R> where T : CheckOnlinePinReq, new() where R : CheckOnlinePinRes, new()
    {
        #region Methods
        /// <summary>
        /// Only adds the constant names of blank fields to errors; nothing is thrown here.
        /// </summary>
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.UserName))
            {
                errors.Add(MwServerConstants.UserName);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.Password))
            {
                errors.Add(MwServerConstants.Password);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            bool isValidUserNameAndPassword = true;
            var user = UserProfileDBHelper.GetUserProfileByUserName(requestParameter.UserName);
            if (user != null)
            {
                // The user counts as the caller's if either its merchant or its terminal matches
                // the request; both need not match.
                if (!(requestMerchant.MerchantRefId == user.MerchantRefId || requestTerminal.NodeId == user.TerminalNodeId))
                {
                    isValidUserNameAndPassword = false;
                    user = null; // not the caller's user: its trials are not counted here
                }
            }
            else
            {
                isValidUserNameAndPassword = false;
            }
            if (isValidUserNameAndPassword)
            {
                try
                {
                    // Any exception from decryption or validation is swallowed below and treated
                    // as a failed login.
                    var password = requestParameter.Version == 2 ? AesGcm256.decrypt(requestParameter.Password) : _3DesEncryption.Decrypt(requestParameter.Password, "YOUR_3DES_KEY_HERE", true);
                    isValidUserNameAndPassword = Membership.ValidateUser(requestParameter.UserName, password);
                }
                catch (Exception) { isValidUserNameAndPassword = false; }
            }
            var authenticateMessage = isValidUserNameAndPassword ? string.Empty : GetErrorMessage(ErrorMessagesEnum.LoginFailed);
            // Trials are counted only for a found user that belongs to the caller, so unknown user
            // names leave no record. A successful check does not reset the stored count here.
            if (!isValidUserNameAndPassword && user != null)
            {
                var loginTrialsLimitMax = Convert.ToInt32(Framework.Manager.SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LoginTrialsNumber));

                var loginTrial = LoginTrialsDBHelper.GetLoginTrialByUserId(user.UserId);
                // Example: with a limit of 3 and a stored count of 2, this becomes 3, which meets
                // the limit below and blocks the user. The count is saved before the block check,
                // so it is kept even if saving the profile fails.
                loginTrial.TrialCount = loginTrial.TrialCount + 1;
                loginTrial.LastLoginDate = DateTime.Now;

                LoginTrialsDBHelper.SaveLoginTrial(loginTrial);

                if (loginTrial.TrialCount >= loginTrialsLimitMax)
                {
                    // Sets Status to 2 and replaces the login-failed message with the blocked
                    // message.
                    user.Status = 2;
                    UserProfileDBHelper.SaveUserProfile(user);
                    authenticateMessage = GetErrorMessage(ErrorMessagesEnum.USER_IS_BLOCKED_MORE_THAN_NUUMBER_OF_TRIES);
                    responseParameter.IsBlocked = true;
                }
            }
            // Success and IsValidOnlinePin always carry the same value, so a blocked user also
            // reports failure.
            responseParameter.Success = isValidUserNameAndPassword;
            responseParameter.IsValidOnlinePin = isValidUserNameAndPassword;
            responseParameter.Message = authenticateMessage;
        }

        private static string GetKeyForPassword(string data)
        {
            var dataChars = string.Format("{0}{1}", data, data);
            var chars = dataChars.ToCharArray();
            var key = "";
            foreach (var c in chars)
            {
                var num = Convert.ToInt32(c);
                key += string.Format("{0:X}", num);
            }

            return key;
        }
        #endregion
    }
}
