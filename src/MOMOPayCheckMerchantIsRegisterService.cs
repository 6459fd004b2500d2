/*
 * Asks the identity service whether a mobile number is registered as a merchant. ValidateRequest
 * requires MobileNumber and records the outcome in isRequestValid instead of throwing. Execute
 * sends the number as UserName through IdentityCommunicator in the request language and copies
 * IsRegister into the response.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Identity;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRANEX.PayLinkManagement
{
    public class MOMOPayCheckMerchantIsRegisterService : MOMOPayCheckMerchantIsRegisterService<MOMOPayCheckMerchantIsRegisterReq, MOMOPayCheckMerchantIsRegisterRes> { }
    public class MOMOPayCheckMerchantIsRegisterService<T, R> : CubeOperationBase<T, R>
        where T : MOMOPayCheckMerchantIsRegisterReq, new()
        where R : MOMOPayCheckMerchantIsRegisterRes, new()
    {
        #region Fields
        /// <summary>
        /// Instance state that is never cleared, so a reused instance would keep earlier entries.
        /// </summary>
        protected List<string> errors = new List<string>();
        protected long currCommunicationLog = 0;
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
                    errors.Add(MwServerConstants.MobileNumber);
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
                // The validation failure is only logged, and Execute later reports it as missing
                // required fields.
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

                var identityCommRequest = new CheckMerchantIsRegisterRequest()
                {
                    UserName = requestParameter.MobileNumber
                };

                var identityCommResponse = IdentityCommunicator.Instance.SendRequest<CheckMerchantIsRegisterResponse>(identityCommRequest, IdentityCommunicatorActions.CheckMerchantIsRegisterRequest, RequestLanguage);

                // A null or unsuccessful reply becomes a plain exception, so the caller sees only
                // the backend-error message and not the identity service's own text.
                if (identityCommResponse == null || !identityCommResponse.Success)
                {
                    throw new Exception("Server Error");
                }
                // Success means the question was answered. Whether the number is registered is
                // carried only by IsRegister.
                responseParameter.Success = true;
                responseParameter.IsRegister = identityCommResponse.IsRegister;
            }
            catch (SOLRANEXBusinessException ex)
            {
                // Only business exceptions pass their message through to the caller unchanged.
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {
                var message = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest)
                    ? ErrorMessagesEnum.MISSING_REQUIRED_FIELDS
                    : ErrorMessagesEnum.BACKEND_ERROR);
                responseParameter.Message = message;
                responseParameter.Success = false;
            }
        }
    }
}
