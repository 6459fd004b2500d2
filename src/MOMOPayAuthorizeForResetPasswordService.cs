/*
 * Starts the MoMoPay authorization that comes before a password reset for a mobile number.
 * ValidateRequest checks the input and records the outcome in isRequestValid instead of throwing.
 * Execute picks the MoMoPay host for the requested environment and sends the authorization. On
 * success it stores the callback request and queues a pending entry in MoMoPayCallBackManager for
 * the follow-up. The caller receives a new GUID as reference number, which ties it to the later
 * callback.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRANEX.PayLinkManagement
{
    public class MoMoPayAuthorizeForResetPasswordService : MoMoPayAuthorizeForResetPasswordService<MoMoPayResetPasswordReq, MoMoPayResetPasswordRes> { }
    public class MoMoPayAuthorizeForResetPasswordService<T, R> : CubeOperationBase<T, R>
        where T : MoMoPayResetPasswordReq, new()
        where R : MoMoPayResetPasswordRes, new()
    {
        #region Fields
        /// <summary>
        /// Instance state that is never cleared, so a reused instance would keep earlier entries.
        /// </summary>
        protected List<string> errors = new List<string>();
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Bridges ValidateRequest and Execute: false makes Execute answer with the missing-fields
        /// message.
        /// </summary>
        protected bool isRequestValid = false;
        protected Exception validationEx = null;
        #endregion
        protected override void ValidateRequest(T requestParameter)
        {
            try
            {
                if (requestParameter == null)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.MobileNumber))
                {
                    // A missing mobile number is reported under the UserName field name.
                    errors.Add(MwServerConstants.UserName);
                }
                // Either FBToken or CallBackURL is enough. When both are blank, the error names
                // only CallBackURL.
                if (string.IsNullOrWhiteSpace(requestParameter.FBToken) && string.IsNullOrWhiteSpace(requestParameter.CallBackURL))
                {
                    errors.Add(MwServerConstants.CallBackURL);
                }
                if (errors.Any())
                {
                    var missingFields = new StringBuilder();
                    foreach (var item in errors)
                    {
                        missingFields.Append(("," + item));
                    }
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, missingFields.ToString().Trim(',')));
                }
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                // Validation errors are only logged, and the caller learns of them through
                // Execute's generic message.
                LogManager.LogException(ex, 0);
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                // This exact message is matched in the last catch to pick MISSING_REQUIRED_FIELDS.
                if (!isRequestValid)
                    throw new Exception(MwServerConstants.InvalidRequest);
                // Takes the first host whose format is MoMoPay and whose target environment equals
                // the request's. hostId stays null if there is none.
                var hostId = Framework.Core.MWServer.Instance.HostsFactory.HostsList.FirstOrDefault(s => s.MessageFormat == Common.Constants.MessageFormat.MoMoPay
                         && s.MoMoPayTargetEnvironment == requestParameter.Environment)?.HostID;

                if (hostId == null)
                {
                    throw new SOLRANEXException(MwServerConstants.InvalidEnvironment);
                }
                var host = Framework.Core.MWServer.Instance.HostsFactory.GetHost(hostId.Value);
                if (host == null)
                {
                    throw new SOLRANEXException(MwServerConstants.HostNotExist);
                }
                var messageAdapter = MessagesAdapter.CreateAdapter(host.MessageType, host.MessageFormat);
                // The same GUID serves as the reference sent to the host, the key of the stored
                // callback record and pending entry, and the reference returned to the caller.
                Guid requestGuid = Guid.NewGuid();

                var configurations = new MOMOPayConfigurations
                {
                    TransactionType = MOMOPayConstants.MOMOPayTransactionType.AuthorizePaymentForResetPassword,
                    RequestReferenceId = requestGuid.ToString(),
                    MerchantLoginValue = requestParameter.MobileNumber
                };

                var response = new ExecuteTransactionRes();

                // No message object is passed; all request data travels in configurations.
                var requestResponse = host.SendMessage(null, configurations);

                messageAdapter.ConvertFromExternalResponse(requestResponse, response);
                // Any action code other than the success code fails. The host's message, when
                // present, reaches the caller unchanged as a business exception, and otherwise a
                // generic backend error is returned.
                if (response?.ActionCode != MiGSConstants.SuccessActionCode)
                {
                    if (response.Message != null)
                        throw new SOLRANEXBusinessException(response.Message);
                    throw new SOLRANEXException("Error");
                }
                // The stored record keeps ExternalRequest, the request text held by the base
                // class.
                MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(new MomoPayCallBackRequest()
                {

                    IdGuid = requestGuid,
                    RequestStr = ExternalRequest,
                    CallBackType = (int)MoMoPayCallBackTypeEum.AuthorizeForResetPassword,
                    CallBackStatus = (int)MoMoPayCallBackStatusEum.New,
                    MobileNumber = requestParameter.MobileNumber
                });

                // The entry is due five minutes from now and keeps the host's
                // UniqueReferenceNumber as AuthReqId. The TryAdd result is not checked.
                MoMoPayCallBackManager.PendingRequests.TryAdd(requestGuid, new PendingRequest()
                {
                    RunTime = DateTime.Now.AddMinutes(5),
                    CallBackType = (int)MoMoPayCallBackTypeEum.AuthorizeForResetPassword,
                    AuthReqId = response.UniqueReferenceNumber,
                    MobileNumber = requestParameter.MobileNumber,
                    FBToken = requestParameter.FBToken,
                    HostId = host.HostID
                });
                responseParameter.ReferenceNumber = requestGuid.ToString();
                responseParameter.Success = true;
            }
            catch (SOLRANEXBusinessException ex)
            {
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {
                // Exceptions other than business exceptions reach the caller only as a generic
                // message, and their own text is not shown.
                var message = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest)
                    ? ErrorMessagesEnum.MISSING_REQUIRED_FIELDS
                    : ErrorMessagesEnum.BACKEND_ERROR);
                responseParameter.Message = message;
                responseParameter.Success = false;
            }
        }
    }
}
