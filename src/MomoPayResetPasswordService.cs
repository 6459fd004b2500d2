/*
 * Resets a user's password at the identity service against a callback record named by a reference
 * GUID. ValidateRequest requires only the mobile number and records the outcome in isRequestValid,
 * leaving the reference and password to Execute. Execute decrypts the new password and requires it
 * to score Strong. It then confirms that the callback is still New and belongs to the same mobile
 * number, sends the reset, and marks the callback Processed. Identity-service messages reach the
 * caller as business errors; every other failure is mapped through GetErrorMessage.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRANEX.HostsCommunicatorEngine;
using Common.Message.IntegrationMessages.Identity;

namespace SOLRANEX.PayLinkManagement
{
    public class MOMOPayResetPasswordService : MOMOPayResetPasswordService<MoMoPayDoResetPasswordReq, MoMoPayDoResetPasswordRes>
    {
        public MOMOPayResetPasswordService()
        {
        }
    }

    public class MOMOPayResetPasswordService<T, R> : CubeOperationBase<T, R>
    where T : MoMoPayDoResetPasswordReq, new()
    where R : MoMoPayDoResetPasswordRes, new()
    {
        protected List<string> errors = new List<string>();
        protected long currCommunicationLog = 0;
        protected bool isRequestValid = false;
        protected Exception validationEx = null;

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
                    errors.Add(MwServerConstants.MobileNumber);
                }

                if (errors.Any())
                {
                    var errorFields = new System.Text.StringBuilder();
                    foreach (var f in errors)
                    {
                        errorFields.Append("," + f);
                    }
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, errorFields.ToString().Trim(',')));
                }
                isRequestValid = true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, 0);
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                if (!isRequestValid)
                {
                    throw new Exception(MwServerConstants.InvalidRequest);
                }

                Guid callbackReference;
                // Check if ReferenceNumber is a valid GUID
                if (!Guid.TryParse(requestParameter.ReferenceNumber, out callbackReference))
                {
                    // A missing or malformed reference is reported as an invalid request.
                    throw new Exception(MwServerConstants.InvalidRequest);
                }

                string _password = null;
                // Unlike the login service there is no clear-text fallback: Password must hold the
                // encrypted form.
                _password = AesGcm256.decrypt(requestParameter.Password);

                if (string.IsNullOrWhiteSpace(_password))
                {
                    throw new Exception("Invalid Password");
                }
                // Anything below Strong is refused. SOLRANEXSystemException is not a business
                // error, so the caller sees a GetErrorMessage text rather than the constant's own.
                if (ValidatePassword.CheckStrength(_password) != ValidatePassword.PasswordScore.Strong)
                {
                    throw new SOLRANEXSystemException(BusinessExceptionConstants.PasswordNotMatched);
                }

                var mpCallbackModel = MomoPayCallBackRequestDBHelper.GetMomoPayCallBackRequest(callbackReference);
                // Only a callback still in the New state and issued for the same mobile number is
                // accepted; any mismatch is reported as an invalid request.
                if (mpCallbackModel == null || mpCallbackModel.CallBackStatus != (int)MoMoPayCallBackStatusEum.New ||
                    mpCallbackModel.MobileNumber != requestParameter.MobileNumber)
                {
                    throw new Exception(MwServerConstants.InvalidRequest);
                }

                // The user name sent is the callback's mobile number, which the check above has
                // matched to the request.
                var resetPassReq = new ResetPasswordRequest()
                {
                    Password = _password,
                    UserName = mpCallbackModel.MobileNumber
                };
                ResetPasswordRes resetPassModel = IdentityCommunicator.Instance.SendRequest<ResetPasswordRes>(resetPassReq, IdentityCommunicatorActions.ResetUserPassword, RequestLanguage);
                if (resetPassModel == null || !resetPassModel.Success)
                {
                    if (!String.IsNullOrWhiteSpace(resetPassModel?.Message))
                        throw new SOLRANEXBusinessException(resetPassModel.Message);
                    else
                        throw new Exception("Server Error");
                }

                // The callback is marked Processed only after the identity service reports
                // success. A failed reset leaves it New for another attempt, while a completed one
                // makes the same reference fail the New check if it is used again.
                mpCallbackModel.CallBackStatus = (int)MoMoPayCallBackStatusEum.Processed;
                MomoPayCallBackRequestDBHelper.SaveMomoPayCallBackRequest(mpCallbackModel);

                responseParameter.Success = true;
            }
            catch (SOLRANEXBusinessException ex)
            {
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {
                string errorMessage = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.InvalidException);
                responseParameter.Message = errorMessage;
                responseParameter.Success = false;
            }
        }


    }

}
