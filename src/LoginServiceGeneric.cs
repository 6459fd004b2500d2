/*
 * Authenticates a merchant-app login and builds the data the app needs to start a session.
 * ValidateRequest checks the required fields and records the outcome in isRequestValid and
 * validationEx instead of throwing. BeforeExecute seeds a login-trial row and logs the request
 * with the password masked. Execute decrypts and checks the password, counts trials and misuse,
 * applies block, expiry and dormancy rules, then branches into terminal or merchant login to fill
 * channels, QR data and merchant details. Most exits serialise the response into InternalResponse
 * and save a communication log, and AfterExecute records the login only when Success is true.
 */
using Common.Constants;
using Common.Constants.Resources;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.Framework.core;
using Common.Message.IntegrationMessages;
using Common.Message.IntegrationMessages.UPG;
using Common.Message.LookupMessages;
using Common.Message.MerchantMessages;
using Common.Message.SurveyManagement;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.LookupManagement;
using SOLRANEX.MerchantManagement;
using SOLRANEX.Security;
using SOLRANEX.SurveyManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using WebMatrix.WebData;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Login Service
    /// </summary>
    /// <typeparam name="T">LoginService</typeparam>
    /// <typeparam name="R">Login Response</typeparam>
    public class LoginService<T, R> : CubeOperationBase<T, R>
    where T : LoginReq, new()
    where R : LoginRes, new()
    {
        /// <summary>
        /// Names of the missing required fields gathered by ValidateRequest, which joins them into
        /// one error message.
        /// </summary>
        protected List<string> errors = new List<string>();
        /// <summary>
        /// Id of the communication log saved for this request. It is filled through the out
        /// parameter of SaveCommunicationLogsAndExceptionLogs, used as the reference for exception
        /// logs and error-ticket messages, and passed to the UPG adapter as CommunicationLogId.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Set by ValidateRequest and cleared again by BeforeExecute on failure. Execute refuses to
        /// proceed while it is false.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// The validation failure, kept so Execute can attach it as the inner exception of the
        /// InvalidRequest error it throws.
        /// </summary>
        protected Exception validationEx = null;
        /// <summary>
        /// The profile Execute loads by user name. AfterExecute reads it to record the login,
        /// relying on Execute having set it whenever Success is true.
        /// </summary>
        private UserProfile curreUserProfile = null;
        private string productId = null;
        /// <summary>
        /// The trial row returned by AddLoginTrial. Its in-memory TrialCount decides blocking on a
        /// wrong password or a wrong app name later in Execute.
        /// </summary>
        private LoginTrial loginTrial;

        /// <summary>
        /// ValidateRequest
        /// </summary>
        /// <param name="requestParameter">Login Request</param>
        protected override void ValidateRequest(T requestParameter)
        {
            // Failures are logged and stored instead of thrown, so the pipeline still reaches
            // BeforeExecute and Execute, which turn them into an InvalidRequest response.
            try
            {
                // Get product id from header of the request
                productId = HttpContext.Current.Request.Headers[GenericConstants.ProductId];

                if (requestParameter == null)
                {
                    // A null request fails before the field checks, so no field names are
                    // collected for it.
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.UserName))
                {
                    errors.Add(MwServerConstants.UserName);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.Password))
                {
                    errors.Add(MwServerConstants.Password);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
                {
                    errors.Add(MwServerConstants.DateTimeLocalTrxn);
                }

                // All missing fields are reported together. For example, two missing names a and b
                // build ",a,b", which Trim(',') turns into "a,b" before it is formatted into
                // RequestFieldsRequiredError.
                if (errors.Any())
                {
                    StringBuilder errorMessage = new StringBuilder();
                    foreach (string error in errors)
                    {
                        errorMessage.Append("," + error);
                    }

                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, errorMessage.ToString().Trim(',')));
                }

                // Reached only when every required field has text. The password is not decrypted
                // or checked here.
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                // Logged with no communication log id, because no log has been saved for this
                // request yet.
                LogManager.LogException(ex, 0);
                validationEx = ex;
                isRequestValid = false;
            }
        }

        /// <summary>
        /// BeforeExecute
        /// </summary>
        /// <param name="requestParameter">LoginService</param>
        /// <param name="responseParameter">Login Response</param>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            // Any failure here also marks the request invalid, so Execute stops with
            // InvalidRequest.
            try
            {
                if (isRequestValid)
                {
                    int userId = WebSecurity.GetUserId(requestParameter.UserName);
                    if (WebSecurity.UserExists(requestParameter.UserName))
                    {
                        // A trial row with count 0 is created the first time a known user appears.
                        // AddLoginTrial and the right-password path later read this row without a
                        // null check.
                        if (!LoginTrialsDBHelper.CheckLoginTrialExists(userId))
                        {
                            LoginTrial loginTrial = new LoginTrial();
                            loginTrial.UserId = userId;
                            loginTrial.LastLoginDate = DateTime.Now;
                            loginTrial.TrialCount = 0;
                            LoginTrialsDBHelper.SaveLoginTrial(loginTrial);
                        }
                    }

                    // Only a valid request is logged, through LogInternalRequest, which masks the
                    // password in the stored text.
                    LogInternalRequest(requestParameter);
                }
            }
            catch (Exception ex)
            {
                // The exception is collected for the base class instead of thrown, and
                // isRequestValid is cleared so Execute stops.
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                isRequestValid = false;
            }
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="requestParameter">Login Request Parameter</param>
        /// <param name="responseParameter">Login Response Parameter</param>
        protected override void Execute(T requestParameter, R responseParameter)
        {

            // StaticIsoQr starts empty, so a response that never reaches QR generation carries an
            // empty string and not null.
            responseParameter.StaticIsoQr = string.Empty;
            // Stays false unless the membership check passes. The wrong-password branch below keys
            // off it.
            bool checkUserAndPass = false;
            try
            {
                if (!isRequestValid)
                {
                    // The message equals InvalidRequest, which the generic catch maps to the
                    // InvalidRequest error text instead of the general technical error.
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest, validationEx);
                }

                string password = requestParameter.Password;
                string userName = requestParameter.UserName;

                // Version 2 clients send the password through AesGcm256. Every other Version value
                // goes through the _3DesEncryption routine. The decrypted text is what Membership
                // validates.
                string decryptedPassword = requestParameter.Version == 2 ? AesGcm256.decrypt(password) : _3DesEncryption.Decrypt(password, "<3DES_KEY_PLACEHOLDER>", true);
                try
                {
                  checkUserAndPass = Membership.ValidateUser(userName, decryptedPassword);
                }
                catch (Exception ex)
                {
                    // The password could not be checked (e.g. the database is down): this is no
                    // failed trial.
                    throw new SOLRANEXSystemException(MwServerConstants.ServerConnectionError, ex);
                }

                // The profile is loaded whether or not the password matched. An unknown user name
                // stops here with a business error, before any trial is counted.
                curreUserProfile = UserProfileDBHelper.GetUserProfileByUserName(userName);
                if (curreUserProfile == null)
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect));
                }

                // The trial is counted before the password result is used, so every attempt by an
                // active user, right or wrong, raises the count. The success paths reset it to 0
                // afterwards.
                loginTrial = LoginService<T, R>.AddLoginTrial(requestParameter.UserName);

                // should Add Login Trial Details 
                AddLoginTrialDetails(curreUserProfile.UserId, string.Empty);

                #region  Misuse 
                // Misuse blocking counts every recorded attempt, successful or not, within a time
                // window. It runs only when MisuseEnabledForAPI converts to true, and a value that
                // is not a boolean string throws into the general error path.
                bool MisuseEnabledForAPI = Convert.ToBoolean(SysConfigurationManager.GetConfParameterValue(Common.Constants.ConfParameterConstants.MisuseEnabledForAPI));

                // Check if misuse is enabled
                if (MisuseEnabledForAPI)
                {
                    int maxNumberOfSuccessLoginTrials = Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(Common.Constants.ConfParameterConstants.BlockUserForMaxNumberOfSuccessLoginTrials));
                    int timeToBlockSuccessLoginTrials = Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(Common.Constants.ConfParameterConstants.TimeToBlockUserForMaxNumberOfSuccessLoginTrials));

                    // get number of times this user tried to login for the last configured minutes
                    List<LoginTrialsDetails> loginTrialsDetails = LoginTrialsDetailsDBHelper.GetLoginTrialDetailsByUserLoginTrialForLastMinutes(curreUserProfile.UserId, timeToBlockSuccessLoginTrials);
                    if (loginTrialsDetails != null && loginTrialsDetails.Any())
                    {
                        // Example: with a limit of 10 and a window of 5 minutes, the tenth
                        // recorded attempt in the last 5 minutes blocks the account and ends the
                        // login. That count includes the attempt just stored by
                        // AddLoginTrialDetails.
                        if (loginTrialsDetails.Count >= maxNumberOfSuccessLoginTrials)
                        {
                            curreUserProfile.Status = (int)UserStatusEnum.Blocked;
                            UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                            // The Blocked status is saved before the throw, so the status switch
                            // refuses later logins even with the right password.
                            throw new SOLRANEXBusinessException(UserModuleConstants.BlockedAccountForMissUse);
                        }
                    }
                }

                #endregion


                // Arabic is chosen only when Accept-Language is exactly "ar" in any case. A
                // missing header or a value such as "ar-EG" gives English.
                CUBELang requestLang = string.IsNullOrWhiteSpace(System.Web.HttpContext.Current.Request.Headers[MwServerConstants.AcceptLanguageHeader]) ||
                                                                           !string.Equals(System.Web.HttpContext.Current.Request.Headers[MwServerConstants.AcceptLanguageHeader], CUBELang.ar.ToString(), StringComparison.OrdinalIgnoreCase)
                                                                           ? CUBELang.en
                                                                           : CUBELang.ar;
                base.RequestLanguage = requestLang;


                // The stored language follows the latest login's request language.
                // RefundOperationBase reads it to choose the Arabic or English push text.
                if (curreUserProfile.Lang != Convert.ToString(base.RequestLanguage))
                {
                    // Save Lang
                    curreUserProfile.Lang = base.RequestLanguage.ToString();
                    UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                }




                Common.DbPropertyLayer.Merchant loggedInMerchant = null;
                BankConfiguration bankConfiguration = null;


                // On a right password, an active user's trial counter is reset in the database
                // straight away. The in-memory loginTrial keeps the counted value, which the
                // app-name checks below still compare with LoginTrialsNumber.
                if (checkUserAndPass)
                {
                    // reste Tirlae to zero
                    UserProfile user = UserProfileDBHelper.GetUserProfileByUserName(requestParameter.UserName);
                    // The row read here is the one BeforeExecute guarantees, so it is not null for
                    // a known user.
                    LoginTrial userLoginTrial = LoginTrialsDBHelper.GetLoginTrialByUserId(user.UserId);
                    if (user.Status == (int)UserStatusEnum.Active)
                    {
                        userLoginTrial.TrialCount = 0;
                        userLoginTrial.LastLoginDate = DateTime.Now;
                        LoginTrialsDBHelper.SaveLoginTrial(userLoginTrial);
                    }


                }


                // Wrong-password path. The profile cannot be null here, because an unknown name
                // already threw. The checks are tried in order, and only the first that matches
                // sets the message.
                if (curreUserProfile == null || !checkUserAndPass)
                {
                    if (curreUserProfile != null)
                    {
                        int usersNotLoginForPastDays = Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.UsersNotLoginForPastDays));
                        int firstTimeLoginDormantDuration = Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.FirstTimeLoginDormantDuration));

                        // Example: with LoginTrialsNumber 3, the third counted attempt inside
                        // TimeToVaildateUser minutes of the previous one blocks the account and
                        // answers UserBlocked.
                        if (loginTrial.TrialCount >= Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LoginTrialsNumber)))
                        {
                            curreUserProfile.Status = (int)UserStatusEnum.Blocked;
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserBlocked);
                            UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                        }
                        else if (curreUserProfile.ExpirationDate != null && curreUserProfile.ExpirationDate < DateTime.Now)
                        {
                            curreUserProfile.Status = (int)UserStatusEnum.Expired;
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserExpired);
                            UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                        }
                        else if (curreUserProfile.LastActivityDate == null)
                        {

                            // A user who has never logged in becomes dormant once the membership
                            // account is older than FirstTimeLoginDormantDuration days. A missing
                            // membership row leaves the status unchanged.
                            WebPagesMembership membership = webpages_MembershipDBHelper.Getwebpages_Membership(curreUserProfile.UserId);
                            if (membership != null && membership.CreateDate < DateTime.Now.AddDays(-firstTimeLoginDormantDuration))
                            {
                                curreUserProfile.Status = (int)UserStatusEnum.Dormant;
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserDormant);
                                UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                            }

                        }
                        else if (curreUserProfile.LastActivityDate < DateTime.Now.AddDays(-(usersNotLoginForPastDays)))
                        {
                            // Otherwise a user idle for longer than UsersNotLoginForPastDays
                            // becomes dormant. For example, with 90 days, a last activity 91 days
                            // ago matches.
                            curreUserProfile.Status = (int)UserStatusEnum.Dormant;
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserDormant);
                            UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                        }
                        else if (curreUserProfile.UserType == UserTypesEnum.Terminal.ToString())
                        {
                            Terminal loggedInTerminal = TerminalDBHelper.GetTerminal(Convert.ToInt32(curreUserProfile.TerminalNodeId));
                            // Terminal users get RespCode "02" with the same user-name-incorrect
                            // text as an unknown user, so the response does not say the password
                            // was wrong.
                            responseParameter.RespCode = "02";
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect);

                        }

                        else if (curreUserProfile.UserType == UserTypesEnum.Merchant.ToString() || curreUserProfile.UserType == UserTypesEnum.AggregatorMerchantAdmin.ToString())
                        {
                            loggedInMerchant = MerchantDBHelper.GetMerchant(Convert.ToInt64(curreUserProfile.MerchantRefId), false);
                            // Merchant and aggregator-admin users whose merchant is missing, or
                            // has its terminals deactivated, get TerminalsActiveFalse instead of
                            // the generic text.
                            if (loggedInMerchant == null || !loggedInMerchant.IsTerminalsActive)
                            {
                                responseParameter.RespCode = "01";
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalsActiveFalse);
                            }
                        }




                    }


                    // Any case that set neither field falls back to RespCode "01" with the
                    // user-name-incorrect text, so a wrong password never says which part was
                    // wrong.
                    if (string.IsNullOrEmpty(responseParameter.Message) && string.IsNullOrEmpty(responseParameter.RespCode))
                    {
                        responseParameter.RespCode = "01";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect);
                    }




                    // The failed login is serialised and logged, then Execute returns with Success
                    // left at its default false.
                    InternalResponse = JsonConvert.SerializeObject(responseParameter);
                    CommunicationLog commLogDB = FillCommunicationLogObj(requestParameter);
                    SaveCommunicationLogsAndExceptionLogs(commLogDB, out currCommunicationLog);
                    return;
                }


                // The bank is taken from the merchant when the profile has a positive
                // MerchantRefId, else from the terminal. A profile with neither, or a bank with no
                // configuration row, ends with BankConfigurationMissing.
                if (curreUserProfile != null && curreUserProfile.MerchantRefId != null && curreUserProfile.MerchantRefId > 0)
                {
                    loggedInMerchant = MerchantDBHelper.GetMerchant(Convert.ToInt64(curreUserProfile.MerchantRefId), false);

                    if (loggedInMerchant.BankId != null)
                    {
                        bankConfiguration = CacheManager.Instance.GetBankConfiguration((long)loggedInMerchant.BankId);
                    }
                }
                else if (curreUserProfile != null && curreUserProfile.TerminalNodeId != null && curreUserProfile.TerminalNodeId > 0)
                {
                    Terminal loggedInTerminal = TerminalDBHelper.GetTerminal(Convert.ToInt32(curreUserProfile.TerminalNodeId));

                    if (loggedInTerminal.BankId != null)
                    {
                        bankConfiguration = CacheManager.Instance.GetBankConfiguration((long)loggedInTerminal.BankId);
                    }
                }

                if (bankConfiguration == null)
                {
                    // A business exception, so the catch shows the BankConfigurationMissing text
                    // itself and creates no error ticket.
                    throw new SOLRANEXBusinessException(MwServerConstants.BankConfigurationMissing);

                }

                #region check UserType
                // Only terminal, merchant and aggregator-merchant-admin users may log in to the
                // app. Other types are refused here, after a right password and before any status
                // check.
                if (curreUserProfile.UserType != UserTypesEnum.Terminal.ToString() && curreUserProfile.UserType != UserTypesEnum.Merchant.ToString() && curreUserProfile.UserType != UserTypesEnum.AggregatorMerchantAdmin.ToString())
                {
                    responseParameter.RespCode = "01";
                    responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.LoginInvalidUserType);
                    InternalResponse = JsonConvert.SerializeObject(responseParameter);
                    CommunicationLog commLogDB = FillCommunicationLogObj(requestParameter);
                    SaveCommunicationLogsAndExceptionLogs(commLogDB, out currCommunicationLog);
                    return;
                }
                #endregion

                #region check user status

                // expiry and dormancy hold on a right password too: the active account takes that status, which the switch refuses
                if (curreUserProfile.Status == (int)UserStatusEnum.Active)
                {
                    // Example: an active user who expired yesterday is saved as Expired, and the
                    // switch below answers UserExpired. Expiry is checked before dormancy, so an
                    // account that is both is marked Expired.
                    if (curreUserProfile.ExpirationDate != null && curreUserProfile.ExpirationDate < DateTime.Now)
                    {
                        curreUserProfile.Status = (int)UserStatusEnum.Expired;
                        UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                    }
                    else if (curreUserProfile.LastActivityDate == null
                        ? webpages_MembershipDBHelper.Getwebpages_Membership(curreUserProfile.UserId)?.CreateDate < DateTime.Now.AddDays(-Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.FirstTimeLoginDormantDuration)))
                        : curreUserProfile.LastActivityDate < DateTime.Now.AddDays(-Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.UsersNotLoginForPastDays))))
                    {
                        // For a never-used account the membership creation date is compared with
                        // FirstTimeLoginDormantDuration days. A missing membership row makes the
                        // lifted comparison false, so the status stays Active. Otherwise
                        // LastActivityDate is compared with UsersNotLoginForPastDays.
                        curreUserProfile.Status = (int)UserStatusEnum.Dormant;
                        UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                    }
                }

                // Locked, Blocked, Expired and Dormant each end the login with RespCode "02",
                // their own message and a saved communication log. Any other status falls through
                // to the login itself.
                switch (curreUserProfile.Status)
                {
                    case (int)UserStatusEnum.Locked:
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserLocked);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB3 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB3, out currCommunicationLog);
                        return;
                    case (int)UserStatusEnum.Blocked:
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserBlocked);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB1 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB1, out currCommunicationLog);
                        return;
                    case (int)UserStatusEnum.Expired:
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserExpired);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB4 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB4, out currCommunicationLog);
                        return;
                    case (int)UserStatusEnum.Dormant:
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserDormant);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB2 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB2, out currCommunicationLog);
                        return;
                    default:
                        break;
                }
                #endregion


                // Terminal users log in as their terminal. The response is built around that
                // terminal and its primary merchant, and IsPrimaryMerchant ends up false.
                if (curreUserProfile.UserType == UserTypesEnum.Terminal.ToString())
                {
                    #region Authentication as terminal

                    Terminal loggedInTerminal = TerminalDBHelper.GetTerminal(Convert.ToInt32(curreUserProfile.TerminalNodeId));


                    #region check if logged in terminal type is either standalone or linked terminal

                    List<int> allowedTerminalTypes = new List<int>();

                    // Production accepts only standalone terminals. Elsewhere linked terminals are
                    // accepted too and the MOTO flag is returned. A VPOS terminal there also adds
                    // VPOS to the allowed list and returns its configuration.
                    if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Production.ToString())
                    {
                        // Production
                        allowedTerminalTypes.Add((int)TerminalTypes.StandAloneTerminal);
                    }
                    else
                    {
                        allowedTerminalTypes.Add((int)TerminalTypes.StandAloneTerminal);
                        allowedTerminalTypes.Add((int)TerminalTypes.LinkedTerminal);
                        if (loggedInTerminal.TerminalTypeId == (int)TerminalTypes.VPOS)
                        {
                            allowedTerminalTypes.Add((int)TerminalTypes.VPOS);
                            VposTerminalConfig vposTerminalConfig = VposTerminalConfigDBHelper.GetVposTerminalConfig(loggedInTerminal.NodeId, loggedInTerminal.TerminalId, null, null);
                            // The configuration's RefundEnabled is replaced with the terminal's
                            // own AllowRefund before it is returned, so the app sees the
                            // terminal's refund permission.
                            if (vposTerminalConfig != null)
                                vposTerminalConfig.RefundEnabled = loggedInTerminal.AllowRefund;
                            responseParameter.VposTerminalConfigs = vposTerminalConfig == null ? null : new List<VposTerminalConfig>() { vposTerminalConfig };
                            responseParameter.IsVPOSTerminal = true;
                        }

                        responseParameter.EnableMoto = loggedInTerminal.EnableMoto;
                        
                    }

                    // GetValueOrDefault maps a terminal with no type to 0, which is in neither
                    // list, so such a terminal is refused like a wrong user name.
                    if (loggedInTerminal != null && !allowedTerminalTypes.Contains(loggedInTerminal.TerminalTypeId.GetValueOrDefault()))
                    {
                        responseParameter.RespCode = "01";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB5 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB5, out currCommunicationLog);
                        return;
                    }
                    #endregion

                    #region Check if logged in terminal is terminal is enabled
                    // Only the Enable status passes. Any other status answers TerminalDisabled
                    // with a saved log.
                    if (loggedInTerminal != null && loggedInTerminal.Status != (int)Common.Constants.TerminalStatus.Enable)
                    {
                        responseParameter.RespCode = "01";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalDisabled);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB222 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB222, out currCommunicationLog);
                        return;
                    }
                    #endregion


                    // The terminal must have a merchant link flagged IsPrimary. If there is none,
                    // the else branch below answers TerminalNotLinked.
                    List<TerminalMerchantDetails> terminalMerchants = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(loggedInTerminal.NodeId);
                    TerminalMerchantDetails terminalMerchantDetails = terminalMerchants.FirstOrDefault(m => m.IsPrimary);

                    if (terminalMerchants.Count > 0 && terminalMerchantDetails != null)
                    {

                        Common.DbPropertyLayer.Merchant merchant = MerchantDBHelper.GetMerchant(terminalMerchantDetails.MerchantRefId, false);

                        // The ProductId header must match the MerchantAppName configured for the
                        // merchant's bank, ignoring case. A mismatch is answered like a wrong
                        // password, including blocking once the counted trials reach
                        // LoginTrialsNumber.
                        if (merchant != null && !IsValidMerchantAppName(merchant))
                        {
                            responseParameter.RespCode = "01";

                            if (loginTrial.TrialCount >= Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LoginTrialsNumber)))
                            {
                                curreUserProfile.Status = (int)UserStatusEnum.Blocked;
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserBlocked);
                                UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                            }
                            else
                            {
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect);
                            }

                            InternalResponse = JsonConvert.SerializeObject(responseParameter);
                            CommunicationLog commLogDB5 = FillCommunicationLogObj(requestParameter);
                            SaveCommunicationLogsAndExceptionLogs(commLogDB5, out currCommunicationLog);
                            return;
                        }

                        // A merchant with its terminals deactivated refuses every terminal login
                        // with TerminalDisabled.
                        if (merchant != null && !merchant.IsTerminalsActive)
                        {
                            responseParameter.RespCode = "01";
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalDisabled);
                            InternalResponse = JsonConvert.SerializeObject(responseParameter);
                            CommunicationLog commLogDB555 = FillCommunicationLogObj(requestParameter);
                            SaveCommunicationLogsAndExceptionLogs(commLogDB555, out currCommunicationLog);
                            return;
                        }


                        if (loggedInTerminal.TerminalTypeId == (int)TerminalTypes.VPOS)
                        {
                            // For a VPOS terminal, only the merchant's terminal entries whose
                            // TerminalId matches this terminal are returned.
                            List<TerminalWithType> terminalWithTypes = TerminalWithTypeDbHepler.GetAllMerchantTerminalsWithTypes(merchant.MerchantRefId);
                            responseParameter.TerminalWithTypes = terminalWithTypes != null ? terminalWithTypes.Where(x => x.TerminalId == loggedInTerminal.TerminalId.ToString()).ToList() : null;
                        }

                        // When IsCheckMerchantApp is on, both the merchant and its bank
                        // configuration must allow the merchant app. Otherwise the answer is
                        // UnAuthorized.
                        bool checkMerchantApp = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.IsCheckMerchantApp);

                        if (checkMerchantApp)
                        {
                            if (merchant != null && (!merchant.IsMerchantApp || (!bankConfiguration.IsMerchantApp)))
                            {
                                responseParameter.RespCode = "01";
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UnAuthorized);
                                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                                CommunicationLog commLogDB5 = FillCommunicationLogObj(requestParameter);
                                SaveCommunicationLogsAndExceptionLogs(commLogDB5, out currCommunicationLog);
                                return;
                            }
                        }

                        WalletAccount walletAccount = null;

                        // The wallet account is read only for a terminal with a wallet id that is
                        // flagged IsTahweel and not suspended. Otherwise walletAccount stays null
                        // and the parent mobile is empty.
                        if (loggedInTerminal.WalletAccountId != null && loggedInTerminal.IsTahweel == true && loggedInTerminal.SuspendTahweel == false)
                        {
                            //Check if Terminal MerchantId Mapped To tahweel Account and get MerchantId 
                            walletAccount = WalletAccountDBHelper.GetWalletAccountById(Convert.ToInt64(loggedInTerminal.WalletAccountId));
                        }

                        string mVisaMerchantId = string.Empty;

                        // The linked account id is stored encrypted. It is decrypted only when the
                        // merchant and the bank's digital-QR settings allow it, and otherwise
                        // stays empty.
                        if (merchant.mVisaAccountId != null && merchant.IsmVisa && bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa)
                        {
                            // Get MerchantId Mapped To M.Visa Account
                            mVisaAccount mVisaAccount = mVisaAccountDBHelper.GetmVisaAccount((long)merchant.mVisaAccountId);
                            if (mVisaAccount != null && !string.IsNullOrWhiteSpace(mVisaAccount.AccountId))
                            {
                                mVisaMerchantId = RC4DataEncryption.DecryptData(mVisaAccount.AccountId);
                            }
                        }

                        // The Arabic merchant name falls back to the English name when empty.
                        responseParameter.PrimaryMerchant = new PrimaryMerchant
                        {
                            MerchantId = merchant.MerchantId.ToString(),
                            MerchantName = merchant.MerchantName,
                            MerchantNameAR = string.IsNullOrEmpty(merchant.MerchantNameAr) ? merchant.MerchantName : merchant.MerchantNameAr,
                            MVisaMerchantId = mVisaMerchantId,
                            IsSVA = merchant.IsSVAAccount,
                            TahweelParentMobile = walletAccount != null ? walletAccount.MerchantIdTahweel : string.Empty,
                            IsAllowCyberSource = merchant.IsCyberSource,

                        };

                        // For a merchant flagged IsUPG, the parent mobile comes from the UPG
                        // account data when that exists, replacing the wallet value.
                        if (merchant.IsUPG)
                        {
                            var upgAccount = UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId);
                            if (upgAccount != null)
                            {
                                responseParameter.PrimaryMerchant.TahweelParentMobile = upgAccount.MerchantIdTahweel;
                            }
                        }


                        if (merchant.IsCyberSource)
                        {
                            // Only the first account found for the merchant and bank is used. Its
                            // merchant id is stored encrypted and is decrypted before it is
                            // returned.
                            var cyberSourceAccount = CyberSourceAccountDBHelper.GetCyberSourceAccountByMerchantRefId(merchant.MerchantRefId, (long)merchant.BankId).FirstOrDefault();

                            if (cyberSourceAccount != null)
                            {
                                responseParameter.PrimaryMerchant.CyberSourceFingerPrintOrgId = cyberSourceAccount.FingerPrintOrgId;
                                if (!string.IsNullOrWhiteSpace(cyberSourceAccount.MerchantId))
                                {
                                    responseParameter.PrimaryMerchant.CyberSourceMerchantId = RC4DataEncryption.DecryptData(cyberSourceAccount.MerchantId);
                                }
                            }
                        }

                        // loggedInTerminal was already dereferenced above, so DigQrTerminal is
                        // always set on this path. The MerchantIdTahweel and MVisaChildMerchantId
                        // assignments below rely on that.
                        if (loggedInTerminal != null)
                        {
                            responseParameter.DigQrTerminal = new PrimaryDigQrTerminal()
                            {
                                NodeId = loggedInTerminal.NodeId,
                                TerminalId = loggedInTerminal.TerminalId.ToString(),
                                Name = loggedInTerminal.Name
                            };
                        }

                        if (walletAccount != null)
                        {
                            // A wallet without its own id gets one built from "002" followed by
                            // the mobile number. For example, mobile 123 gives "002123".
                            responseParameter.DigQrTerminal.MerchantIdTahweel = string.IsNullOrWhiteSpace(walletAccount.MerchantIdTahweel) ? $"002{walletAccount.MobileNumber}" : walletAccount.MerchantIdTahweel;
                        }


                        // Card is offered when the bank enables POS or e-commerce. Points need
                        // card as well, a points host on the bank, and a touch-point account on a
                        // merchant flagged for it.
                        responseParameter.IsCard = (bankConfiguration.IsPos || bankConfiguration.IsEcommerce);
                        responseParameter.IsPoint = responseParameter.IsCard && bankConfiguration.HostRefIdForPoints != null && merchant.TouchPointAccountId != null && merchant.IsTouchPoint;
                        responseParameter.IsBenefit = bankConfiguration.IsBenefit && merchant.IsBenefit;
                        // In production, Tahweel follows the terminal, merchant and bank flags. In
                        // development, a UPG merchant takes it from its UPG account's digital-QR
                        // settings instead. In every other case it stays false.
                        if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Production.ToString())
                        {
                            // production
                            responseParameter.IsTahweel = (loggedInTerminal.IsTahweel == true && loggedInTerminal.SuspendTahweel == false && merchant.IsTahweel && bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel);
                        }
                        else if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString())
                        {

                            if (merchant != null && merchant.IsUPG)
                            {
                                // not in prod
                                var upgAccount = UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId);
                                responseParameter.IsTahweel = (upgAccount != null &&
                                upgAccount.IsMeezaDigitalEnabled &&
                                upgAccount.IsDigitalQR &&
                                !string.IsNullOrWhiteSpace(upgAccount.DigitalQRTerminalId));
                                if (string.IsNullOrWhiteSpace(responseParameter.PrimaryMerchant.TahweelParentMobile))
                                {
                                    responseParameter.PrimaryMerchant.TahweelParentMobile = upgAccount?.MerchantIdTahweel;
                                }

                            }
                        }
                        // IsMVisa needs the bank's digital-QR flags, a terminal flagged IsMVisa
                        // and not suspended, and a merchant flagged IsmVisa.
                        responseParameter.IsMVisa = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && loggedInTerminal.IsMVisa == true && loggedInTerminal.SuspendmVisa == false && merchant.IsmVisa;

                        var merchantMVisaId = string.Empty;

                        // In development, UPG merchants get their static QR from the UPG host.
                        // Otherwise a QR is generated only for an enabled terminal with IsTahweel
                        // or IsMVisa set.
                        if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString()
                            && merchant != null && merchant.IsUPG)
                        {
                            // not prod
                            GenerateStaticQRRedUPG(requestParameter, responseParameter, merchant, loggedInTerminal);

                        }
                        else if (loggedInTerminal != null && loggedInTerminal.Status == (int)TerminalStatus.Enable &&
                        (responseParameter.IsTahweel || responseParameter.IsMVisa))
                        {

                            // generate static qr and save in merchant session
                            responseParameter.StaticIsoQr = GenerateStaticQR(loggedInTerminal.NodeId, merchant.MerchantRefId, walletAccount != null ? (long?)walletAccount.Id : null, out merchantMVisaId);

                        }


                        // Stays empty unless GenerateStaticQR succeeded and returned an id.
                        responseParameter.DigQrTerminal.MVisaChildMerchantId = merchantMVisaId;

                        // Success is set before the trial reset and currency lookups. An exception
                        // after this point still reaches the catch, which sets Success back to
                        // false.
                        responseParameter.IsPrimaryMerchant = false;
                        responseParameter.Success = true;
                        responseParameter.RespCode = "0";

                        // The counter is reset here for any status that reached this point,
                        // guarded against a missing row, so a successful terminal login ends with
                        // zero trials.
                        LoginTrial userLoginTrial = LoginTrialsDBHelper.GetLoginTrialByUserId(curreUserProfile.UserId);
                        if (userLoginTrial != null)
                        {
                            userLoginTrial.TrialCount = 0;
                            userLoginTrial.LastLoginDate = DateTime.Now;
                            LoginTrialsDBHelper.SaveLoginTrial(userLoginTrial);
                        }

                        responseParameter.Enforce3DSecure = merchant.Enforce3DSecure;
                        responseParameter.AmountEnforce3DS = merchant.AmountEnforce3DS;


                        if (merchant != null && merchant.IsMPGS)
                        {
                            List<MPGSAccountVM> merchantMpgsAccounts = MPGSAccountDBHelper.GetMPGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId.GetValueOrDefault());
                            if (merchantMpgsAccounts != null && merchantMpgsAccounts.Any())
                            {
                                responseParameter.MPGSMerchantName = RC4DataEncryption.DecryptData(merchantMpgsAccounts.FirstOrDefault().MerchantName);
                            }
                        }

                        // The settlement currency code is parsed as an int, so a non-numeric value
                        // throws into the general error path. The description in the request
                        // language and the decimal places come from the cached currency list.
                        if (merchant.SettlementId != null)
                        {
                            MerchantSettlement settlement = MerchantSettlementDBHelper.GetMerchantSettlement((int)merchant.SettlementId);
                            if (settlement != null)
                            {
                                responseParameter.CurrencyCode = int.Parse(settlement.SettCurrency);
                                var currencyTransaction = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == int.Parse(settlement.SettCurrency));
                                if (currencyTransaction != null)
                                {
                                    responseParameter.CurrencyName = RequestLanguage == CUBELang.ar ? currencyTransaction.DescriptionAr : currencyTransaction.Describtion;

                                    responseParameter.CurrencyNameAR = currencyTransaction.DescriptionAr;
                                    responseParameter.CurrencyNameEN = currencyTransaction.Describtion;

                                    responseParameter.DecimalPlace = currencyTransaction.DecimalPlace;
                                }
                            }
                        }


                        GetSurveyQuestions(responseParameter);

                    }
                    else
                    {
                        // RespCode "02" with TerminalNotLinked when the terminal has no primary
                        // merchant link.
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalNotLinked);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB5 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB5, out currCommunicationLog);
                        return;
                    }

                    #endregion
                }
                else
                {
                    #region authentication as merchant

                    // get merchant terminal
                    var merchant = MerchantDBHelper.GetMerchant(Convert.ToInt64(curreUserProfile.MerchantRefId), false);

                    // Same app-name rule as the terminal path. This exit serialises the response
                    // but returns without saving a communication log.
                    if (merchant != null && !IsValidMerchantAppName(merchant))
                    {
                        responseParameter.RespCode = "01";

                        if (loginTrial.TrialCount >= Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.LoginTrialsNumber)))
                        {
                            curreUserProfile.Status = (int)UserStatusEnum.Blocked;
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserBlocked);
                            UserProfileDBHelper.SaveUserProfile(curreUserProfile);
                        }
                        else
                        {
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNameIsIncorrect);
                        }

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        return;
                    }



                    Bank bank = merchant != null ? BankDBHelper.GetBank(merchant.BankId.GetValueOrDefault()) : null;

                    // A profile whose merchant row is missing is answered as an invalid user type.
                    if (merchant == null)
                    {
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.LoginInvalidUserType);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB6 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB6, out currCommunicationLog);
                        return;
                    }

                    else if (!merchant.IsTerminalsActive)
                    {
                        responseParameter.RespCode = "01";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalDisabled);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB7 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB7, out currCommunicationLog);
                        return;
                    }


                    // Same merchant-app rule as the terminal path: with IsCheckMerchantApp on,
                    // both the merchant and the bank must allow the app.
                    bool checkMerchantApp = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.IsCheckMerchantApp);

                    if (checkMerchantApp)
                    {
                        if (!merchant.IsMerchantApp || (!bankConfiguration.IsMerchantApp))
                        {
                            responseParameter.RespCode = "01";
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UnAuthorized);
                            InternalResponse = JsonConvert.SerializeObject(responseParameter);
                            CommunicationLog commLogDB7 = FillCommunicationLogObj(requestParameter);
                            SaveCommunicationLogsAndExceptionLogs(commLogDB7, out currCommunicationLog);
                            return;
                        }
                    }

                    // The merchant must have at least one terminal. The full list goes back to the
                    // app as TerminalWithTypes.
                    responseParameter.TerminalWithTypes = TerminalWithTypeDbHepler.GetAllMerchantTerminalsWithTypes(merchant.MerchantRefId);

                    if (responseParameter.TerminalWithTypes == null || !responseParameter.TerminalWithTypes.Any())
                    {
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.NoTerminalAssigned);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB8 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB8, out currCommunicationLog);
                        return;

                    }

                    //VPOS Terminal GET VPOSConfig
                    if ((Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Development.ToString().ToUpper())
                        && merchant.VPOSEnabled && bankConfiguration.VPOSEnabled)
                    {
                        // Development only, and only when both the merchant and the bank enable
                        // VPOS. Each returned configuration's RefundEnabled is replaced by the
                        // AllowRefund of the matching VPOS terminal. The environment name is
                        // compared ignoring case here.
                        List<VposTerminalConfig> vposTerminalConfigs = VposTerminalConfigDBHelper.GetVPOSConfigTerminalByMerchant(merchant.MerchantRefId);
                        if (vposTerminalConfigs != null)
                        {
                            var vposTerminals = responseParameter.TerminalWithTypes.Where(s => s.TerminalTypeName == TerminalTypes.VPOS.ToString());

                            if (vposTerminals.Count() > 0)
                            {

                                foreach (TerminalWithType vpos in vposTerminals)
                                {
                                    Terminal vposTerminal = TerminalDBHelper.GetTerminal(Convert.ToInt32(vpos.NodeId));

                                    VposTerminalConfig vposTerminalConfig = vposTerminalConfigs.FirstOrDefault(s => s.NodeId == Convert.ToInt32(vpos.NodeId));
                                    if (vposTerminalConfig != null) vposTerminalConfig.RefundEnabled = vposTerminal.AllowRefund;
                                }
                            }
                        }
                        responseParameter.VposTerminalConfigs = vposTerminalConfigs;
                    }
                    else
                    {
                        responseParameter.VposTerminalConfigs = null;
                    }

                    FetchLookupReq fetchLookupReq = new FetchLookupReq()
                    {
                        BankId = merchant.BankId.GetValueOrDefault(),
                        MerchantRefId = merchant.MerchantRefId,
                        Entity = LookupEntities.TerminalList
                    };

                    // FetchLookup runs without authentication to get display names of the
                    // merchant's terminals. A failed or empty lookup ends the login with
                    // NoTerminalAssigned.
                    FetchLookupRes fetchLookupRes = new FetchLookup()
                    {
                        AllowAnonymous = true
                    }.ExecuteOperation(fetchLookupReq);

                    if (fetchLookupRes != null && fetchLookupRes.Success == SuccessEnum.Success && fetchLookupRes.Lookup != null)
                    {
                        responseParameter.Terminals = fetchLookupRes.Lookup.Select(t => t.DisplayName).ToList();
                    }

                    if (responseParameter.Terminals == null || !responseParameter.Terminals.Any())
                    {
                        responseParameter.RespCode = "02";
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.NoTerminalAssigned);
                        InternalResponse = JsonConvert.SerializeObject(responseParameter);
                        CommunicationLog commLogDB8 = FillCommunicationLogObj(requestParameter);
                        SaveCommunicationLogsAndExceptionLogs(commLogDB8, out currCommunicationLog);
                        return;
                    }


                    // A null CanRefund counts as false.
                    responseParameter.IsRefundEnabled = merchant.CanRefund.GetValueOrDefault();


                    // The merchant's digital-QR terminal drives DigQrTerminal, IsTahweel, IsMVisa
                    // and QR generation below, and it may be null.
                    Terminal merchantDigitalQRTerminal = TerminalDBHelper.GetMerchantDigitalQRTerminal(Convert.ToInt32(curreUserProfile.MerchantRefId));


                    WalletAccount merchantWalletAccount = null;
                    // The wallet account is read only when the bank allows digital QR with Tahweel
                    // and the merchant has a wallet id and is flagged IsTahweel.
                    if (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && merchant.WalletAccountId != null && merchant.IsTahweel == true)
                    {
                        // Check if Merchant Mapped To tahweel Account and get MerchantId 
                        merchantWalletAccount = WalletAccountDBHelper.GetWalletAccountById((long)merchant.WalletAccountId);
                    }

                    var walletMerchantId = string.Empty;
                    if (bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa &&
                        merchant.mVisaAccountId != null && merchant.IsmVisa == true && bankConfiguration != null)
                    {
                        // Get MerchantId Mapped To M.Visa Account
                        mVisaAccount mVisaAccount = mVisaAccountDBHelper.GetmVisaAccount((long)merchant.mVisaAccountId);
                        if (mVisaAccount != null && !string.IsNullOrWhiteSpace(mVisaAccount.AccountId))
                        {
                            walletMerchantId = RC4DataEncryption.DecryptData(mVisaAccount.AccountId);
                        }
                    }

                    // A merchant with a positive AggregatorId is reported as an aggregator
                    // sub-merchant.
                    var isCardMerchant = merchant.AggregatorId != null && merchant.AggregatorId > 0;

                    // M2M and cash-out need an SVA merchant with the matching flag, and they apply
                    // only in production. The environment names are compared ignoring case.
                    bool isM2MAllowed = merchant.IsSVAAccount && merchant.AllowM2M &&
                    SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Production.ToString().ToUpper();

                    bool isAllowCashOut = merchant.IsSVAAccount && merchant.AllowCashOut &&
                    SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Production.ToString().ToUpper();


                    if (merchant.IsSVAAccount)
                    {
                        isM2MAllowed = merchant.AllowM2M && SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Production.ToString().ToUpper();
                        isAllowCashOut = merchant.AllowCashOut && SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Production.ToString().ToUpper();
                    }

                    // Unlike the terminal path, the parent mobile falls back to the wallet's plain
                    // mobile number, with no "002" prefix, when the wallet has no id of its own.
                    responseParameter.PrimaryMerchant = new PrimaryMerchant
                    {
                        MerchantId = merchant.MerchantId.ToString(),
                        MerchantName = merchant.MerchantName,
                        MerchantNameAR = string.IsNullOrEmpty(merchant.MerchantNameAr) ? merchant.MerchantName : merchant.MerchantNameAr,
                        TahweelParentMobile = merchantWalletAccount != null ? (string.IsNullOrWhiteSpace(merchantWalletAccount.MerchantIdTahweel) ? merchantWalletAccount.MobileNumber : merchantWalletAccount.MerchantIdTahweel) : string.Empty,
                        MVisaMerchantId = walletMerchantId,
                        IsSVA = merchant.IsSVAAccount,
                        IsM2MAllowed = isM2MAllowed,
                        IsAllowCashOut = isAllowCashOut,
                        IsAggSubMerchant = isCardMerchant,
                        IsAllowCyberSource = merchant.IsCyberSource,
                    };

                    if (merchant.IsCyberSource)
                    {
                        var cyberSourceAccount = CyberSourceAccountDBHelper.GetCyberSourceAccountByMerchantRefId(merchant.MerchantRefId, (long)merchant.BankId).FirstOrDefault();

                        if (cyberSourceAccount != null)
                        {
                            responseParameter.PrimaryMerchant.CyberSourceFingerPrintOrgId = cyberSourceAccount.FingerPrintOrgId;
                            if (!string.IsNullOrWhiteSpace(cyberSourceAccount.MerchantId))
                            {
                                responseParameter.PrimaryMerchant.CyberSourceMerchantId = RC4DataEncryption.DecryptData(cyberSourceAccount.MerchantId);
                            }
                        }
                    }

                    // DigQrTerminal is set only when the bank has digital QR with at least one of
                    // its channels and the merchant has a digital-QR terminal, so it may stay null
                    // here.
                    if (bankConfiguration.IsDigQR && (bankConfiguration.DigQR_IsTahweel || bankConfiguration.DigQR_IsmVisa) && merchantDigitalQRTerminal != null)
                    {
                        responseParameter.DigQrTerminal = new PrimaryDigQrTerminal()
                        {
                            NodeId = merchantDigitalQRTerminal.NodeId,
                            TerminalId = merchantDigitalQRTerminal.TerminalId.ToString(),
                            Name = merchantDigitalQRTerminal.Name
                        };
                    }

                    responseParameter.IsCard = (bankConfiguration.IsEcommerce || bankConfiguration.IsPos);
                    responseParameter.IsPoint = responseParameter.IsCard && bankConfiguration.HostRefIdForPoints != null && merchant.TouchPointAccountId != null && merchant.IsTouchPoint;
                    responseParameter.IsBenefit = bankConfiguration.IsBenefit && merchant.IsBenefit;
                    // Tahweel needs the bank's digital-QR Tahweel flags and an enabled,
                    // unsuspended digital-QR terminal flagged IsTahweel. In development, a UPG
                    // merchant takes it from its UPG account's IsMeezaDigitalEnabled instead.
                    responseParameter.IsTahweel = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsTahweel && merchantDigitalQRTerminal != null && merchantDigitalQRTerminal.Status == (int)Common.Constants.TerminalStatus.Enable && merchantDigitalQRTerminal.IsTahweel && merchantDigitalQRTerminal.SuspendTahweel == false;
                    if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString())
                    {
                        // dev
                        if (merchant.IsUPG)
                        {
                            var upgAccount = UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId);
                            responseParameter.IsTahweel = upgAccount != null &&
                                upgAccount.IsMeezaDigitalEnabled;
                            if (string.IsNullOrWhiteSpace(responseParameter.PrimaryMerchant.TahweelParentMobile))
                            {
                                responseParameter.PrimaryMerchant.TahweelParentMobile = upgAccount?.MerchantIdTahweel;
                            }

                        }
                    }

                    // IsMVisa also needs a positive linked account id. In development, a UPG
                    // merchant can also gain it from its UPG account's IsmVisaEnabled.
                    responseParameter.IsMVisa = bankConfiguration.IsDigQR && bankConfiguration.DigQR_IsmVisa && merchantDigitalQRTerminal != null && merchantDigitalQRTerminal.Status == (int)Common.Constants.TerminalStatus.Enable && merchantDigitalQRTerminal.IsMVisa && merchantDigitalQRTerminal.SuspendmVisa == false && merchant.mVisaAccountId != null && merchant.mVisaAccountId >0;

                    if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString() && merchant.IsUPG)
                    {
                        // not in prod
                        var upgAccount = UPGAccountDataDBHelper.GetUPGAccountData(merchant.UPGAccountId);
                        responseParameter.IsMVisa = responseParameter.IsMVisa||
                            (upgAccount != null && upgAccount.IsmVisaEnabled);

                    }

                    var merchantMVisaId = string.Empty;

                    long? walletAccountId = null;

                    if (merchantWalletAccount != null)
                    {
                        walletAccountId = merchantWalletAccount.Id;
                    }

                    // QR generation follows the same split as the terminal path, keyed on the
                    // merchant's digital-QR terminal and the wallet account id.
                    if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString()
                        && merchant.IsUPG)
                    {
                        // not in prod
                        GenerateStaticQRRedUPG(requestParameter, responseParameter, merchant, merchantDigitalQRTerminal);

                    }
                    else
                    {
                        if (merchantDigitalQRTerminal != null && merchantDigitalQRTerminal.Status == (int)Common.Constants.TerminalStatus.Enable && (responseParameter.IsTahweel || responseParameter.IsMVisa))
                        {
                            // generate static qr and save in merchant session
                            responseParameter.StaticIsoQr = GenerateStaticQR(merchantDigitalQRTerminal.NodeId, merchant.MerchantRefId, walletAccountId, out merchantMVisaId);
                        }
                    }





                    // Success is set before the optional lookups below. As in the terminal path, a
                    // later exception still turns it false in the catch.
                    responseParameter.Success = true;
                    responseParameter.IsPrimaryMerchant = true;
                    responseParameter.RespCode = "0";

                    responseParameter.Enforce3DSecure = merchant.Enforce3DSecure;
                    responseParameter.AmountEnforce3DS = merchant.AmountEnforce3DS;


                    if (merchant != null && merchant.IsMPGS)
                    {
                        List<MPGSAccountVM> merchantMpgsAccounts = MPGSAccountDBHelper.GetMPGSAccountByMerchantRefId(merchant.MerchantRefId, merchant.BankId.GetValueOrDefault());
                        if (merchantMpgsAccounts != null && merchantMpgsAccounts.Any())
                        {
                            responseParameter.MPGSMerchantName = RC4DataEncryption.DecryptData(merchantMpgsAccounts.FirstOrDefault().MerchantName);
                        }
                    }


                    //Get Payment Link
                    if (merchant.QRLink)
                    {
                        // Example: root R, merchant id 123 and name "A B" give "R/?q=123_A%20B".
                        // The name is URI-escaped but the id is not.
                        string SiteRootValue = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BraroNiaRoot);
                        string pay_link = SiteRootValue + "/?q=" + merchant.MerchantId + "_" + Uri.EscapeDataString(merchant.MerchantName);
                        responseParameter.MerchantQRLink = pay_link;
                    }


                    if (merchant.SettlementId != null)
                    {
                        MerchantSettlement settlement = MerchantSettlementDBHelper.GetMerchantSettlement((int)merchant.SettlementId);
                        if (settlement != null)
                        {
                            responseParameter.CurrencyCode = int.Parse(settlement.SettCurrency);
                            var currencyTransaction = CacheManager.Instance.CurrencyList.FirstOrDefault(s => s.Id == int.Parse(settlement.SettCurrency));
                            if (currencyTransaction != null)
                            {
                                responseParameter.CurrencyName = RequestLanguage == CUBELang.ar ? currencyTransaction.DescriptionAr : currencyTransaction.Describtion;
                                responseParameter.CurrencyNameAR = currencyTransaction.DescriptionAr;
                                responseParameter.CurrencyNameEN = currencyTransaction.Describtion;

                                responseParameter.DecimalPlace = currencyTransaction.DecimalPlace;
                            }
                        }
                    }

                    

                    #endregion
                }


                // A missing or non-numeric UserPasswordExpiryDay leaves 0 days, which forces a
                // password change on every login, since any password age is at least 0 days.
                long PasswordExpiryDayinDays = 0;
                long.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.UserPasswordExpiryDay), out PasswordExpiryDayinDays);


                if (curreUserProfile.ForceChangePassword == true || ((DateTime.Now - WebSecurity.GetPasswordChangedDate(curreUserProfile.UserName)).TotalDays >= PasswordExpiryDayinDays))
                {
                    responseParameter.ForceChangePassword = true;
                }

                responseParameter.ServicePaymentsEnabled = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ServicePaymentsEnabled);

                // Cube specific data
                string token = GenerateApiToken();
                // The token lives for TokenExpirationTimeLimit minutes, or 30 when the setting is
                // null. The token and the secure hash are two separate random values stored
                // together against the user.
                DateTime tokenExpirationDate = DateTime.Now.AddMinutes(int.Parse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.TokenExpirationTimeLimit) ?? "30"));
                String secureHash = GenerateApiToken();

                UserProfileDBHelper.UserApiLogin(curreUserProfile.UserId, token, tokenExpirationDate, secureHash);

                responseParameter.AuthToken = token;
                responseParameter.SecureHashKey = secureHash;
                responseParameter.UserId = curreUserProfile.UserId;
                /*
            1 Card
            2 Tahweel
            3 mVisa
            4 Cash
            6 Points
            */
                ResourceManager resource = new ResourceManager(typeof(TransactionChannelResource));
                // Channels follows the request language, while ChannelsAR and ChannelsEN always
                // carry each language. Values are the TransactionChannel numbers as decimal
                // strings.
                responseParameter.Channels = new List<Lookup>();
                responseParameter.ChannelsAR = new List<Lookup>();
                responseParameter.ChannelsEN = new List<Lookup>();
                // The card channel is listed when either card or Benefit is on, so both use the
                // Card value.
                if (responseParameter.IsCard || responseParameter.IsBenefit)
                {
                    responseParameter.Channels.Add(new Lookup() { DisplayName = requestLang == CUBELang.ar ? GenericConstants.CardAr : "Card", Value = TransactionChannel.Card.ToString("D") });
                    responseParameter.ChannelsAR.Add(new Lookup() { DisplayName = GenericConstants.CardAr, Value = TransactionChannel.Card.ToString("D") });
                    responseParameter.ChannelsEN.Add(new Lookup() { DisplayName = "Card", Value = TransactionChannel.Card.ToString("D") });
                }
                if (responseParameter.IsPoint)
                {
                    responseParameter.Channels.Add(new Lookup() { DisplayName = requestLang == CUBELang.ar ? GenericConstants.PointAr : "Point", Value = TransactionChannel.Point.ToString("D") });
                    responseParameter.ChannelsAR.Add(new Lookup() { DisplayName = GenericConstants.PointAr, Value = TransactionChannel.Point.ToString("D") });
                    responseParameter.ChannelsEN.Add(new Lookup() { DisplayName = "Point", Value = TransactionChannel.Point.ToString("D") });

                }
                if (responseParameter.IsTahweel)
                {
                    responseParameter.Channels.Add(new Lookup() { DisplayName = requestLang == CUBELang.ar ? GenericConstants.TahweelAr : "Meeza Digital", Value = TransactionChannel.Tahweel.ToString("D") });
                    responseParameter.ChannelsAR.Add(new Lookup() { DisplayName = GenericConstants.TahweelAr, Value = TransactionChannel.Tahweel.ToString("D") });
                    responseParameter.ChannelsEN.Add(new Lookup() { DisplayName = "Meeza Digital", Value = TransactionChannel.Tahweel.ToString("D") });
                }
                if (responseParameter.IsMVisa)
                {
                    responseParameter.Channels.Add(new Lookup() { DisplayName = requestLang == CUBELang.ar ? GenericConstants.mVisaAr : "Visa", Value = TransactionChannel.mVisa.ToString("D") });
                    responseParameter.ChannelsAR.Add(new Lookup() { DisplayName = GenericConstants.mVisaAr, Value = TransactionChannel.mVisa.ToString("D") });
                    responseParameter.ChannelsEN.Add(new Lookup() { DisplayName = "Visa", Value = TransactionChannel.mVisa.ToString("D") });
                }
                // Cash is offered only in development, and only when CashEnabled is set for the
                // bank configuration's bank.
                if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.Development.ToString())
                {
                    bool isCashEnabled = SysConfigurationManager.GetConfParamBool(ConfParameterConstants.CashEnabled, bankConfiguration.BankId);
                    if (isCashEnabled)
                    {
                        responseParameter.Channels.Add(new Lookup() { DisplayName = requestLang == CUBELang.ar ? GenericConstants.CashAr : "Cash", Value = TransactionChannel.Cash.ToString("D") });
                        responseParameter.ChannelsAR.Add(new Lookup() { DisplayName = GenericConstants.CashAr, Value = TransactionChannel.Cash.ToString("D") });
                        responseParameter.ChannelsEN.Add(new Lookup() { DisplayName = "Cash", Value = TransactionChannel.Cash.ToString("D") });
                    }
                }

                GetSurveyQuestions(responseParameter);

                // The push token is stored only when the app sends one. RefundOperationBase pushes
                // refunds to the first merchant user that has such a token.
                if (!String.IsNullOrWhiteSpace(requestParameter.FBToken))
                {
                    UserProfileDBHelper.UpdateUserToken(userName, requestParameter.FBToken);
                }
                // When no settlement currency set the decimal places, the default currency of the
                // user's bank supplies them.
                if(responseParameter.DecimalPlace == 0)
                {
                    var fractionCode = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency((long)curreUserProfile.BankId).ParamValue));
                    responseParameter.DecimalPlace = fractionCode;
                }
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                CommunicationLog commLogDBFinal = FillCommunicationLogObj(requestParameter);
                SaveCommunicationLogsAndExceptionLogs(commLogDBFinal, out currCommunicationLog);
            }
            catch (SOLRANEXBusinessException ex)
            {
                // Business errors show their own message and are kept in ListExceptionDetails. No
                // error ticket is created for them.
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
                ListExceptionDetails.Add(new ExceptionDetails(ex));

                CommunicationLog commLogDB = FillCommunicationLogObj(requestParameter);
                SaveCommunicationLogsAndExceptionLogs(commLogDB, out currCommunicationLog);
            }
            catch (Exception ex)
            {
                // Other errors hide their text. InvalidRequest maps to its own message, and
                // everything else maps to the general technical error.
                string errorMessage = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.GeneralTechnicalError);

                responseParameter.Message = errorMessage;
                responseParameter.Success = false;

                // The log is saved first so that the exception row can reference it through
                // currCommunicationLog.
                CommunicationLog commLogDB = FillCommunicationLogObj(requestParameter);
                SaveCommunicationLogsAndExceptionLogs(commLogDB, out currCommunicationLog);
                // The exception row id becomes the error ticket. For example, id 42 is formatted
                // into ErrorTicketFormat and placed before the message, followed by a colon.
                long refId = LogManager.LogException(ex, currCommunicationLog);
                if (refId > 0)
                {
                    errorMessage = string.Format(MwServerConstants.ErrorTicketFormat, refId) + ":" + errorMessage;
                    responseParameter.Message = errorMessage;

                    if (currCommunicationLog > 0)
                    {
                        // With a saved communication log, the final response is encrypted and
                        // attached to that log in the background.
                        string encryptedResponse = RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter));
                        LogManager.LogCommunicationMessageAsync(message: null,
                                            encryptedResponse,
                                            reference1: null,
                                            reference2: null,
                                            commRefId: 0,
                                            payData3: null,
                                            payData4: null,
                                            payData5: null,
                                            payData6: null,
                                            payData7: 0,
                                            methodName: null,
                                            commLogDBRefId: currCommunicationLog);
                    }


                }
            }
        }

        /// <summary>
        /// AfterExecute
        /// </summary>
        /// <param name="requestParameter">Login Request Parameter</param>
        /// <param name="responseParameter">Login Response Parameter</param>
        protected override void AfterExecute(T requestParameter, R responseParameter)
        {
            // The base step runs first. On success, the login is recorded with the new API token,
            // and a user whose LastActivityDate is still null is flagged as logging in for the
            // first time.
            base.AfterExecute(requestParameter, responseParameter);
            if (responseParameter.Success)
            {
                if (curreUserProfile.LastActivityDate == null)
                {
                    responseParameter.IsFirstLogin = true;
                }
                UserProfileDBHelper.SaveUserProfileLoginData(userProfileId: curreUserProfile.UserId, ipAddress: null, isLogin: true, apiToken: responseParameter.AuthToken, isApiToken: true);
            }
        }

        #region private methods
        /// <summary>
        /// Runs GetBraroNiaCode without authentication to get the ISO QR text for the terminal and
        /// optional wallet account. On failure it returns an empty QR and an empty id, so login
        /// continues without a QR.
        /// </summary>
        private string GenerateStaticQR(int terminalNodeId, int merchantRefId, long? walletAccId, out string mVisaMerchantId)
        {
            mVisaMerchantId = string.Empty;
            GetBraroNiaCodeRes getBraroNiaCodeRes = new GetBraroNiaCode() { AllowAnonymous = true }.ExecuteOperation(new GetBraroNiaCodeReq()
            {
                MerchantRefId = merchantRefId,
                TerminalNodeId = terminalNodeId,
                WalletAccountId = walletAccId,
            });
            if (getBraroNiaCodeRes.Success != SuccessEnum.Success)
                return String.Empty;

            mVisaMerchantId = getBraroNiaCodeRes.mVisaMerchantId;
            return getBraroNiaCodeRes.ISOQR;
        }

        private void LogInternalRequest(T transaction)
        {
            // hide password
            string realPassword = transaction.Password;
            // The password is masked only while serialising and is put back straight after,
            // because Execute still needs the real value.
            transaction.Password = "***";
            InternalRequest = JsonConvert.SerializeObject(transaction);
            transaction.Password = realPassword;
        }

        /// <summary>
        /// Hashes a new GUID plus the current time with SHA-256 and returns 64 lowercase hex
        /// characters. The GUID is what makes two calls in the same second differ.
        /// </summary>
        private string GenerateApiToken()
        {
            string token = null;
            string newKey = string.Format("{0}{1:yyyyMMddHHmmss}", Guid.NewGuid().ToString(), DateTime.Now);

            using (SHA256CryptoServiceProvider mySHA256 = new SHA256CryptoServiceProvider())
            {
                // Create SHA256 Hash
                byte[] arrayData = mySHA256.ComputeHash(Encoding.ASCII.GetBytes(newKey));
                StringBuilder data = new StringBuilder();

                for (int i = 0; i < arrayData.Length; i++)
                {
                    data.Append(arrayData[i].ToString("x2"));
                }

                token = data.ToString();
            }

            return token;
        }

        private static LoginTrial AddLoginTrial(string userName)
        {

            UserProfile userProfile = UserProfileDBHelper.GetUserProfileByUserName(userName);
            LoginTrial loginTrial = LoginTrialsDBHelper.GetLoginTrialByUserId(userProfile.UserId);
            // Only active users are counted. An attempt within TimeToVaildateUser minutes of the
            // last one adds 1, and a later one restarts the count at 1. For example, with a
            // 15-minute window, attempts 5 minutes apart go 1 then 2, and a third 20 minutes later
            // is back to 1. Other statuses return the row unchanged.
            if (userProfile.Status == (int)UserStatusEnum.Active)
            {
                TimeSpan lastLogin = DateTime.Now.Subtract(loginTrial.LastLoginDate);
                if (lastLogin.TotalMinutes < Convert.ToInt32(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.TimeToVaildateUser)))
                {
                    loginTrial.TrialCount = loginTrial.TrialCount + 1;
                    loginTrial.LastLoginDate = DateTime.Now;
                }
                else
                {
                    loginTrial.TrialCount = 1;
                    loginTrial.LastLoginDate = DateTime.Now;
                }
                LoginTrialsDBHelper.SaveLoginTrial(loginTrial);
            }

            return loginTrial;
        }

        /// <summary>
        /// Doubles the input and writes each character's code as unpadded uppercase hex. For
        /// example, "ab" becomes "abab" and then "61626162".
        /// </summary>
        private static string GetKeyForPassword(string data)
        {
            string userData = string.Format("{0}{1}", data, data);
            char[] chars = userData.ToCharArray();

            string hex = "";
            foreach (char input in chars)
            {
                int value = Convert.ToInt32(input);
                hex += string.Format("{0:X}", value);
            }

            return hex;
        }

        private bool IsValidMerchantAppName(Common.DbPropertyLayer.Merchant merchant)
        {
            if (merchant != null)
            {
                // The ProductId header is matched against the bank's MerchantAppName, ignoring
                // case. A null merchant, a blank setting or a missing header all fail.
                var merchantAppName = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MerchantAppName, merchant.BankId);
                var productId = HttpContext.Current.Request.Headers[MwServerConstants.ProductId];

                if (!string.IsNullOrWhiteSpace(merchantAppName) && !string.IsNullOrWhiteSpace(productId) && productId.ToLower() == merchantAppName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Only RequestDateTime is filled, from the client's DateTimeLocalTrxn.
        /// </summary>
        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            return new CommunicationLog
            {
                RequestDateTime = request.DateTimeLocalTrxn,
            };
        }

        /// <summary>
        /// Each call stores one attempt row. These rows are what the misuse check counts within its
        /// window.
        /// </summary>
        private void AddLoginTrialDetails(int userId, string ipAddress, string notes = "")
        {
            LoginTrialsDetails loginTrialsDetails = new LoginTrialsDetails()
            {
                UserId = userId,
                DateTime = DateTime.Now,
                IpAddress = ipAddress,
                Notes = notes
            };
            LoginTrialsDetailsDBHelper.Save(loginTrialsDetails);
        }

        private void GetSurveyQuestions(R responseParameter)
        {
            // Development only. The questions are requested in the request language and left unset
            // when none come back.
            if (Common.Constants.Resources.SOLRANEX_App_GlobalResources.EnvironmentName.ToUpper() == EnvironmentName.Development.ToString().ToUpper())
            {
                SurveyQuestionsRes surveyQuestionsRes = new SurveyQuestions().ExecuteOperation(new SurveyQuestionsReq()
                {
                    lang = RequestLanguage
                });
                if (surveyQuestionsRes != null && surveyQuestionsRes.Questions != null)
                {
                    responseParameter.SurveyQuestions = surveyQuestionsRes.Questions;
                }

            }
        }


        private void GenerateStaticQRRedUPG(T requestParameter, R responseParameter, Common.DbPropertyLayer.Merchant merchant, Terminal terminal)
        {
            // Make new Request
            UPGMessagesAdapter upgAdapter = new UPGMessagesAdapter();
            ExternalUPGRequestBase extRequest = null;
            ExternalUPGResponseBase extRes = null;

            UPGReq request = new UPGReq();

            // The UPG host must be registered as a HostsCommunicatorWithVariables. Otherwise a
            // system exception ends the login in the general error path.
            HostsCommunicatorWithVariables dstHost = MWServer.Instance.HostsFactory.GetHost(UPGConstants.UPGHost) as HostsCommunicatorWithVariables;

            if (dstHost == null)
            {
                throw new SOLRANEXSystemException($"Could not find UPG host");
            }

            // The adapter is filled before InitMessage, because InitMessage reads the merchant
            // channel the adapter has fetched.
            FillAdapterData(requestParameter, upgAdapter, dstHost, merchant, terminal);
            InitMessage(requestParameter, request, upgAdapter);


            extRequest = (ExternalUPGRequestBase)upgAdapter.ConvertToExternalRequest(request, MessageFormat.GetStaticQR);
            ExternalRequest = JsonConvert.SerializeObject(extRequest);
            // The service path is set after the request text is copied into ExternalRequest, so
            // that logged copy does not contain it.
            extRequest.ServiceURl = "paylink.svc/api/GetStaticQR";
            extRes = (ExternalUPGResponseBase)dstHost.SendMessage(extRequest);
            if (extRes != null)
            {
                // The UPG answer overwrites StaticIsoQr, Message and Success. ExternalResponse
                // then keeps the whole login response as it stands at that moment.
                InitResponse(responseParameter, extRes);
                ExternalResponse = JsonConvert.SerializeObject(responseParameter);
            }
        }
        private void InitResponse(R responseParameter, ExternalUPGResponseBase res)
        {
            if (res != null)
            {
                responseParameter.StaticIsoQr = res.ISOQR;
                responseParameter.Message = res.Message;
                // Success is true only for a non-blank value that bool.Parse reads as true. Text
                // that is not a boolean throws.
                responseParameter.Success = !string.IsNullOrWhiteSpace(res.Success) && bool.Parse(res.Success);
            }
        }
        private void InitMessage(T requestParameter, UPGReq req, MessagesAdapter adapter)
        {
            // The local time is sent as twelve digits in yyMMddHHmmss form. UPGSecretKey is placed
            // in SecureHash exactly as stored.
            req.DateTimeLocalTrxn = DateTime.Now.ToString("yyMMddHHmmss");
            req.MerchantId = adapter.MerchantChannel.UPGMerchantId.ToString();
            req.SecureHash = adapter.MerchantChannel.UPGSecretKey;
            req.TerminalId = adapter.MerchantChannel.DigitalQRTerminalId;
        }
        private void FillAdapterData(T request, MessagesAdapter adapt, HostsCommunicator dstHost, Common.DbPropertyLayer.Merchant requestMerchant, Terminal requestTerminal)
        {

            // The adapter gets this request's communication log id, the host, the merchant and
            // terminal, the merchant channel from FetchMerchantChannel, and the host's store id.
            adapt.CommunicationLogId = currCommunicationLog;
            adapt.Host = dstHost;
            adapt.TransactionMerchant = requestMerchant;
            adapt.TransactionTerminal = requestTerminal;
            adapt.MerchantChannel = new FetchMerchantChannel().ExecuteOperation(
            new FetchMerchantChannelReq()
            {

                Merchant = requestMerchant

            });
            adapt.StoreId = dstHost.StoreId;
        }
    }
}
