/*
 * Handles a forgot-password request for terminal and merchant-side users through three overrides
 * that share isRequestValid: ValidateRequest sets it, BeforeExecute fills the internal request
 * only when it is true, and Execute refuses the request when it is false. Execute loads the user
 * profile and turns away unsupported user types, blocked statuses and inactive terminals or
 * merchants. It then either opens a support ticket asking for a reset, or, when the bank allows
 * automatic reset and the caller gave an email or mobile, checks those details and runs
 * ResetPassword. Every outcome is serialised into InternalResponse and written to the
 * communication log.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.SupportTicketMessages;
using Common.Message.UserMessages;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.UserManagement;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    public class ForgotPasswordService<T, R> : CubeOperationBase<T, R>
        where T : ForgotPasswordReq, new()
        where R : ForgotPasswordRes, new()
    {
        /// <summary>
        /// Names of missing required fields. ValidateRequest only ever appends to this list, and
        /// joins the names into one error message when the list is not empty.
        /// </summary>
        protected List<string> errors = new List<string>();
        /// <summary>
        /// Id of the communication log row saved by the latest
        /// SaveCommunicationLogsAndExceptionLogs call. It is 0 until one is saved, and the generic
        /// catch re-logs the reply only when it is above 0.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Written by ValidateRequest and read by BeforeExecute and Execute. It defaults to false,
        /// so a request that was never validated is refused as invalid.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// Passed as the inner exception of the invalid-request error that Execute throws.
        /// </summary>
        protected Exception validationEx = null;
        /// <summary>
        /// Profile found by user name in Execute. Every later check, and the reset itself, reads
        /// from it.
        /// </summary>
        private UserProfile curreUserProfile = null;

        #region Operation Methods
        /// <summary>
        /// Never throws to the caller. Any failure, including a null request, is logged and leaves
        /// isRequestValid false, which Execute later turns into an InvalidRequest reply.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            try
            {
                if (requestParameter == null)
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);

                // Whitespace-only values count as missing. Each missing field's constant is
                // queued, so all gaps are reported in one message.
                if (string.IsNullOrWhiteSpace(requestParameter.UserName))
                    errors.Add(MwServerConstants.UserName);

                if (string.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
                    errors.Add(MwServerConstants.DateTimeLocalTrxn);

                if (errors.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    // Example: errors [A, B] build ",A,B", and trimming ',' leaves "A,B" for the
                    // format placeholder.
                    foreach (string val in errors)
                        sb.Append("," + val);

                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, sb.ToString().Trim(new char[] { ',' })));
                }

                // Reached only when no field is missing, because any throw above skips it.
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex);

                isRequestValid = false;
            }
        }

        /// <summary>
        /// Skipped for invalid requests, so FillInternalRequest never receives a null or incomplete
        /// request.
        /// </summary>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            if (isRequestValid)
                FillInternalRequest(requestParameter);
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                // The thrown message is exactly MwServerConstants.InvalidRequest. The generic
                // catch matches on that message to answer with the InvalidRequest error rather
                // than an internal server error.
                if (!isRequestValid)
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest, validationEx);

                // A null result means no such user. It is reported as UserNotExist through the
                // business catch.
                curreUserProfile = UserProfileDBHelper.GetUserProfileByUserNameForgotPassword(requestParameter.UserName);

                // Arabic is chosen only when the Accept-Language header equals CUBELang.AR's name
                // exactly; any other value, including a missing header, gives English. The
                // messages built below use this language.
                RequestLanguage = HttpContext.Current.Request.Headers[MwServerConstants.AcceptLanguageHeader] == CUBELang.AR.ToString() ? CUBELang.AR : CUBELang.EN;
                if (curreUserProfile == null)
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.UserNotExist));
                }

                // Only these user types with a BankId go on, which also keeps BankId.Value safe to
                // read later. Any other profile gets the same UserNotExist message as an unknown
                // user, and Success is left at its default.
                if ((curreUserProfile.UserType != "Terminal" && curreUserProfile.UserType != "Merchant" && curreUserProfile.UserType != "AggregatorMerchantAdmin"
                    && curreUserProfile.UserType != "Merchant" && curreUserProfile.UserType != "AggregatorAccountAdmin") || !curreUserProfile.BankId.HasValue)
                {
                    // Every early return in Execute follows the same order: set Message, serialise
                    // the reply into InternalResponse, then save the communication log, so the log
                    // holds the exact reply.
                    responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.UserNotExist);

                    InternalResponse = JsonConvert.SerializeObject(responseParameter);

                    CommunicationLog comLogObj = FillCommunicationLogObj(requestParameter);

                    SaveCommunicationLogsAndExceptionLogs(comLogObj, out currCommunicationLog);

                    return;
                }

                // Locked, Inactive, Pending and Deleted users each get their own message and stop
                // here. Any other status falls through to the reset flow.
                switch (curreUserProfile.Status)
                {
                    case (int)Status.Locked:
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.PMUserLocked);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj, out currCommunicationLog);

                        return;

                    case (int)Status.Inactive:
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.PMUserInactive);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj2 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj2, out currCommunicationLog);

                        return;

                    case (int)Status.Pending:
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.PMUserPending);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj3 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj3, out currCommunicationLog);

                        return;

                    case (int)Status.Deleted:
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.PMUserDeleted);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj4 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj4, out currCommunicationLog);

                        return;
                }

                // Automatic reset needs both a contact detail from the caller and the bank's
                // AutoResetPassword setting. With no contact detail, or no bank configuration, the
                // flow falls back to a support ticket.
                bool autoReset = false;
                if (!string.IsNullOrWhiteSpace(requestParameter.UserEmail) || !string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
                {
                    BankConfiguration bankConfiguration = CacheManager.Instance.GetBankConfiguration(curreUserProfile.BankId.Value);
                    autoReset = bankConfiguration != null && bankConfiguration.AutoResetPassword;
                }

                List<MerchantRequestType> merchantRequestTypes = null;
                // Request types are loaded only for the ticket path, so merchantRequestTypes stays
                // null when autoReset is true.
                if (!autoReset)
                {
                    merchantRequestTypes = MerchantRequestTypesDBHelper.GetAllMerchantRequestTypes();
                }

                if (curreUserProfile.UserType == "Terminal")
                {
                    // TerminalNodeId is converted to int. The terminal must be of the management
                    // type and Active before its merchant is checked.
                    Terminal terminal = TerminalDBHelper.GetTerminal(Convert.ToInt32(curreUserProfile.TerminalNodeId));
                    Merchant merchant = null;

                    // A terminal of another type gets NotSupported. Because of the null test here,
                    // a missing terminal falls into the next branch and gets TerminalsNotActve, as
                    // a non-active one does.
                    if (terminal != null && terminal.TerminalTypeId != (int)ETerminalType.TerminalManagementTypes)
                    {
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.NotSupported);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj4 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj4, out currCommunicationLog);

                        return;
                    }
                    else if (terminal == null || terminal.Status != (int)Status.Active)
                    {
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalsNotActve);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj4 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj4, out currCommunicationLog);

                        return;
                    }
                    else
                    {
                        // The merchant comes from the mapping marked IsPrimary. No primary mapping
                        // gives NotMerchantTerminalAvaible; a primary merchant that is missing or
                        // has IsTerminalsActive false gives TerminalsNotActve.
                        var merchantTerminalMappings = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(terminal.NodeId);
                        var primaryMerchant = merchantTerminalMappings.FirstOrDefault(m => m.IsPrimary);
                        if (primaryMerchant != null && merchantTerminalMappings.Count > 0)
                        {
                            merchant = MerchantDBHelper.GetMerchant(primaryMerchant.MerchantRefId, false);
                            if (merchant == null || !merchant.IsTerminalsActive)
                            {
                                responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalsNotActve);

                                InternalResponse = JsonConvert.SerializeObject(responseParameter);

                                CommunicationLog comLogObj5 = FillCommunicationLogObj(requestParameter);

                                SaveCommunicationLogsAndExceptionLogs(comLogObj5, out currCommunicationLog);

                                return;
                            }
                        }
                        else
                        {
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.NotMerchantTerminalAvaible);

                            InternalResponse = JsonConvert.SerializeObject(responseParameter);

                            CommunicationLog comLogObj5 = FillCommunicationLogObj(requestParameter);

                            SaveCommunicationLogsAndExceptionLogs(comLogObj5, out currCommunicationLog);

                            return;
                        }
                    }

                    // With autoReset the terminal checks above still apply, but no ticket is
                    // raised.
                    if (!autoReset)
                    {
                        // requestTypeId stays 0 when no request type is named
                        // MwServerConstants.ForgetPassword. The search and the saved ticket then
                        // both use 0 as the type.
                        int requestTypeId = 0;
                        if (merchantRequestTypes != null && merchantRequestTypes.Any())
                        {
                            MerchantRequestType resetPasswordReqType = merchantRequestTypes.FirstOrDefault(s => s.RequestName == MwServerConstants.ForgetPassword);
                            if (resetPasswordReqType != null)
                                requestTypeId = resetPasswordReqType.Id;
                        }

                        SearchSupportTicketReq searchReq = new SearchSupportTicketReq();
                        // A start of 0 with a length of int.MaxValue asks for every matching
                        // request by this creator and type in one page.
                        searchReq.DisplayLength = int.MaxValue;
                        searchReq.DisplayStart = 0;
                        searchReq.IsAll = false;
                        searchReq.CreatorId = curreUserProfile.UserId;
                        searchReq.ProblemTypeId = requestTypeId;

                        List<SearchSupportTicket> merchantRequestRes = MerchantRequestsDBHelper.SearchMerchantRequest(searchReq);

                        // Any returned request is enough to refuse a second ticket.
                        if (merchantRequestRes.Count > 0)
                        {
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.MerchantRequestAlreay_Exist);

                            InternalResponse = JsonConvert.SerializeObject(responseParameter);

                            CommunicationLog comLogObj6 = FillCommunicationLogObj(requestParameter);

                            SaveCommunicationLogsAndExceptionLogs(comLogObj6, out currCommunicationLog);

                            return;
                        }

                        // The ticket text names the terminal. The ticket is tied to the primary
                        // merchant and this terminal's node, and its new id is returned in
                        // MerchantRequestId.
                        string msgDetails = string.Format(MwServerConstants.ResetUserForTerminal, terminal.Name);

                        responseParameter.MerchantRequestId = SaveSupportTicket(curreUserProfile.UserId, msgDetails, merchant.MerchantRefId, terminal.NodeId, requestTypeId, DateTime.Now);
                    }
                }
                else if (curreUserProfile.UserType == "Merchant" || curreUserProfile.UserType == "AggregatorMerchantAdmin"
                    || curreUserProfile.UserType == "AggregatorAccountAdmin")
                {
                    // Merchant-side users are checked through their merchant. It must exist, have
                    // IsTerminalsActive set and own at least one terminal.
                    Merchant merchant = MerchantDBHelper.GetMerchant(Convert.ToInt64(curreUserProfile.MerchantRefId));

                    if (merchant == null)
                    {
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.MerchantNotExist);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj6 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj6, out currCommunicationLog);

                        return;
                    }

                    if (!merchant.IsTerminalsActive)
                    {
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.TerminalsNotActve);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj7 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj7, out currCommunicationLog);

                        return;
                    }

                    List<TerminalWithType> merchantTerminals = TerminalWithTypeDbHepler.GetAllMerchantTerminalsWithTypes(merchant.MerchantRefId);
                    if (merchantTerminals == null || !merchantTerminals.Any())
                    {
                        responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.MerchantActiveTerminalNotFound);

                        InternalResponse = JsonConvert.SerializeObject(responseParameter);

                        CommunicationLog comLogObj6 = FillCommunicationLogObj(requestParameter);

                        SaveCommunicationLogsAndExceptionLogs(comLogObj6, out currCommunicationLog);

                        return;
                    }

                    // Same duplicate check and ticket as the terminal path, with the merchant's
                    // name in the ticket text.
                    if (!autoReset)
                    {
                        int requestTypeId = 0;
                        if (merchantRequestTypes != null && merchantRequestTypes.Any())
                        {
                            MerchantRequestType resetPasswordReqType = merchantRequestTypes.FirstOrDefault(s => s.RequestName == MwServerConstants.ForgetPassword);
                            if (resetPasswordReqType != null)
                                requestTypeId = resetPasswordReqType.Id;
                        }

                        SearchSupportTicketReq searchReq = new SearchSupportTicketReq();
                        searchReq.DisplayLength = int.MaxValue;
                        searchReq.DisplayStart = 0;
                        searchReq.IsAll = false;
                        searchReq.CreatorId = curreUserProfile.UserId;
                        searchReq.ProblemTypeId = requestTypeId;

                        List<SearchSupportTicket> merchantRequestRes = MerchantRequestsDBHelper.SearchMerchantRequest(searchReq);

                        if (merchantRequestRes.Count > 0)
                        {
                            responseParameter.Message = GetErrorMessage(ErrorMessagesEnum.MerchantRequestAlreay_Exist);

                            InternalResponse = JsonConvert.SerializeObject(responseParameter);

                            CommunicationLog comLogObj6 = FillCommunicationLogObj(requestParameter);

                            SaveCommunicationLogsAndExceptionLogs(comLogObj6, out currCommunicationLog);

                            return;
                        }

                        string merchantNameMessage = string.Format(MwServerConstants.ResetUserForMerchant, merchant.MerchantName);

                        // The first terminal returned supplies the node, parsed from its string
                        // NodeId with int.Parse.
                        responseParameter.MerchantRequestId = SaveSupportTicket(curreUserProfile.UserId, merchantNameMessage, merchant.MerchantRefId, int.Parse(merchantTerminals.First().NodeId), requestTypeId, DateTime.Now);
                    }
                }

                // Runs for either user kind once the checks pass. Only here are the caller's
                // contact details compared with the profile.
                if (autoReset)
                {
                    bool isValid = false;
                    // When both details are given, both must match. Email comparison ignores case.
                    // Phone comparison removes every "+2" from the stored number and then needs an
                    // exact match; for example, stored "+2100" matches a given "100".
                    if (!string.IsNullOrWhiteSpace(requestParameter.UserEmail) && !string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
                    {
                        isValid = !string.IsNullOrWhiteSpace(curreUserProfile.Email) && curreUserProfile.Email.ToLower() == requestParameter.UserEmail.ToLower()
                    && !string.IsNullOrWhiteSpace(curreUserProfile.Phone) && curreUserProfile.Phone.Replace("+2", string.Empty) == requestParameter.UserMobileNumber;
                    }
                    else if (!string.IsNullOrWhiteSpace(requestParameter.UserEmail))
                    {
                        isValid = !string.IsNullOrWhiteSpace(curreUserProfile.Email) && curreUserProfile.Email.ToLower() == requestParameter.UserEmail.ToLower();
                    }
                    else if (!string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
                    {
                        isValid = !string.IsNullOrWhiteSpace(curreUserProfile.Phone) && curreUserProfile.Phone.Replace("+2", string.Empty) == requestParameter.UserMobileNumber;
                    }

                    // A mismatch throws a business error in the caller's language, and the
                    // business catch returns it as the message.
                    if (!isValid)
                    {
                        throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.EmailOrPhoneNotIsCorrect, RequestLanguage));
                    }

                    // When ForceChangePassword is unset or false, the 30-minute limit is skipped.
                    // When it is true, a reset is allowed only if there is no password history or
                    // the last change is over 30 minutes old; a change at 10:00 allows a reset
                    // only after 10:30.
                    bool isPasswordDurationExpired = !curreUserProfile.ForceChangePassword.GetValueOrDefault();
                    if (!isPasswordDurationExpired)
                    {
                        DateTime? lastPasswordHistoryChangeDate = UserPasswordHistoryDBHelper.GetChangeDateForLastPasswordHistory(curreUserProfile.UserId);
                        isPasswordDurationExpired = !lastPasswordHistoryChangeDate.HasValue || lastPasswordHistoryChangeDate.Value.AddMinutes(30) < DateTime.Now;
                        if (!isPasswordDurationExpired)
                        {
                            throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.CanOnlyResetEvery30Min));
                        }
                    }

                    string newPassword = null;
                    bool passwordExistedBefore = true;
                    // Draws new passwords until one whose SHA-256 hash is not in the user's
                    // password history.
                    while (passwordExistedBefore)
                    {
                        newPassword = GeneratePassword.GeneratePasswordWithNotRepeat(6);
                        string newPasswordHashed = MemebrshipManager.GenerateHashedSHA256(newPassword);
                        passwordExistedBefore = MemebrshipManager.IsNewPasswordExistInPasswordsHistory(newPasswordHashed, curreUserProfile.UserId);
                    }

                    // SMS wins whenever a mobile number was given, even if an email was given too.
                    // autoReset already guarantees at least one of them, so a method is always set
                    // here.
                    int? notificationMethodType = null;
                    if (!string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
                        notificationMethodType = (int)NotificationMethodTypes.SMS;
                    else if (!string.IsNullOrWhiteSpace(requestParameter.UserEmail))
                        notificationMethodType = (int)NotificationMethodTypes.EMail;

                    // The nested operation runs with AllowAnonymous set and the caller's language.
                    // The generated password fills both NewPassword and ConfirmPassword.
                    ResetPassword resetPassword = new ResetPassword();
                    resetPassword.AllowAnonymous = true;
                    resetPassword.RequestLanguage = RequestLanguage;

                    ResetPasswordRes resetPasswordRes = resetPassword.ExecuteOperation(
                        new ResetPasswordReq
                        {
                            UserId = curreUserProfile.UserId,
                            NewPassword = newPassword,
                            ConfirmPassword = newPassword,
                            NotificationMethod = notificationMethodType
                        });

                    // Anything but ThreeState.True, including a null reply, becomes the generic
                    // server-error business message. On success, the send flags from the nested
                    // reset are copied to the reply.
                    if (resetPasswordRes == null || resetPasswordRes.Success != ThreeState.True)
                    {
                        throw new SOLRANEXBusinessException(MwServerConstants.ServerErrorPleaseTryAgain);
                    }

                    responseParameter.IsSendEmail = resetPasswordRes.IsSendEmail;
                    responseParameter.IsSendSMS = resetPasswordRes.IsSendSMS;
                }

                // Reached by the ticket path after a ticket is saved, and by the auto-reset path
                // after a reset. Both log success the same way.
                responseParameter.Success = true;

                InternalResponse = JsonConvert.SerializeObject(responseParameter);

                CommunicationLog comLogObjSuc = FillCommunicationLogObj(requestParameter);

                SaveCommunicationLogsAndExceptionLogs(comLogObjSuc, out currCommunicationLog);
            }
            catch (SOLRANEXBusinessException ex)
            {
                // Business errors are kept in ListExceptionDetails and their message is returned
                // as is. They are not passed to LogManager.LogException.
                this.ListExceptionDetails.Add(new ExceptionDetails(ex));

                responseParameter.Message = ex.Message;
                responseParameter.Success = false;

                InternalResponse = JsonConvert.SerializeObject(responseParameter);

                CommunicationLog comLogObjEx = FillCommunicationLogObj(requestParameter);

                SaveCommunicationLogsAndExceptionLogs(comLogObjEx, out currCommunicationLog);
            }
            catch (Exception ex)
            {
                // Only an exception whose message equals MwServerConstants.InvalidRequest maps to
                // the InvalidRequest error. Every other failure is reported as an internal server
                // error.
                string message = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.InternalServerError);

                responseParameter.Message = message;
                responseParameter.Success = false;

                InternalResponse = JsonConvert.SerializeObject(responseParameter);

                CommunicationLog comLogObjEx = FillCommunicationLogObj(requestParameter);

                SaveCommunicationLogsAndExceptionLogs(comLogObjEx, out currCommunicationLog);

                // Logged after the communication log is saved, so the exception can be linked to
                // currCommunicationLog.
                long errorTicket = LogManager.LogException(ex, currCommunicationLog);

                // A positive error ticket is put in front of the message. The updated reply is
                // then encrypted and added to the communication log, because the copy saved above
                // lacks the ticket.
                if (errorTicket > 0)
                {
                    message = string.Format(MwServerConstants.ErrorTicketFormat, errorTicket) + ":" + message;

                    responseParameter.Message = message;

                    if (currCommunicationLog > 0)
                    {
                        LogManager.LogCommunicationMessageAsync(message: RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter)), communicationLogId: currCommunicationLog);
                    }
                }
            }
        }

        #endregion

        #region Filling Methods

        /// <summary>
        /// Only the caller's local transaction time is recorded. Other CommunicationLog fields keep
        /// their defaults here.
        /// </summary>
        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            CommunicationLog communicationLog = new CommunicationLog();
            communicationLog.RequestDateTime = request.DateTimeLocalTrxn;
            return communicationLog;
        }

        /// <summary>
        /// Saves the merchant request first, then its opening message, which needs the new
        /// request's id cast to int. The request id is returned.
        /// </summary>
        private long SaveSupportTicket(int userId, string message, int merchantRefId, int terminalNode, int requestTypeId, DateTime date)
        {
            // Severity is the first type returned, or 0 when none exist.
            int severityTypeId = 0;
            var allSeverityTypes = SupportTiecktSeverityTypesDBHelper.GetAllSupportTiecktSeverityTypes();
            if (allSeverityTypes != null && allSeverityTypes.Any())
            {
                severityTypeId = allSeverityTypes.First().Id;
            }

            long merchantRequestId = MerchantRequestsDBHelper.SaveMerchantRequest(new MerchantRequest
            {
                RequestTypeId = requestTypeId,
                RequestDateTime = date,
                MerchantRefId = merchantRefId,
                TerminalNodeId = terminalNode,
                SeverityTypeId = severityTypeId,
                CreatorId = userId,
                IsHandled = false
            });

            MerchantRequestMessageDBHelper.SaveMerchantRequestMessage(new MerchantRequestMessage
            {
                MessageDetails = message,
                MessageDate = date,
                UserId = userId,
                MerchantRequestId = (int)merchantRequestId
            });

            return merchantRequestId;
        }
        #endregion
    }
}
