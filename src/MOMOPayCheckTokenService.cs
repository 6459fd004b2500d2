/*
 * Checks an auth token by forwarding it to the identity service and copying the validity,
 * merchant, terminal and user fields of a successful reply into the response. ValidateRequest does
 * not throw on bad input; it records its outcome in isRequestValid. Execute depends on that flag
 * being set on the same instance, and if it was never set, Execute reports an invalid request.
 * Failures never escape Execute: an identity-service message reaches the caller as it is, and any
 * other exception is turned into a message through GetErrorMessage.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Message.IntegrationMessages.Identity;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Closes the generic service over CheckTokenReq and CheckTokenRes so it can be created without
    /// type arguments.
    /// </summary>
    public class MOMOPayCheckTokenService : MOMOPayCheckTokenService<CheckTokenReq, CheckTokenRes>
    {
        public MOMOPayCheckTokenService()
        {
        }
    }

    public class MOMOPayCheckTokenService<T, R> : CubeOperationBase<T, R>
    where T : CheckTokenReq, new()
    where R : CheckTokenRes, new()
    {
        /// <summary>
        /// Collects the names of missing fields; any entry makes validation fail.
        /// </summary>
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

                if (string.IsNullOrWhiteSpace(requestParameter.AuthToken))
                {
                    errors.Add(MwServerConstants.RequestTokenNotFound);
                }

                // Each entry is appended with a leading comma and the result is then trimmed: with
                // entries A and B the builder holds ",A,B" and the formatted text gets "A,B".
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
                // Validation errors are only logged, not rethrown; the caller learns of them when
                // Execute sees the false flag.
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

                var identityRequest = new CheckTokenRequest()
                {
                    AuthToken = requestParameter.AuthToken
                };
                CheckTokenRes identityRes = IdentityCommunicator.Instance.SendRequest<CheckTokenRes>(identityRequest, IdentityCommunicatorActions.CheckToken, RequestLanguage);
                // A null reply or one with Success false ends the call: the service's own message
                // is passed on as a business error, and with no message a generic failure is
                // raised.
                if (identityRes == null || !identityRes.Success)
                {
                    if (!String.IsNullOrWhiteSpace(identityRes?.Message))
                        throw new SOLRANEXBusinessException(identityRes.Message);
                    else
                        throw new Exception("Server Error");
                }
                responseParameter.IsValid = identityRes.IsValid;
                responseParameter.Message = identityRes.Message;
                responseParameter.Success = identityRes.Success;
                responseParameter.MerchantId = identityRes.MerchantId;
                responseParameter.TerminalId = identityRes.TerminalId;
                responseParameter.UserName = identityRes.UserName;

            }
            catch (SOLRANEXBusinessException ex)
            {
                responseParameter.Message = ex.Message;
                responseParameter.Success = false;
            }
            catch (Exception ex)
            {
                // Only an exception whose message equals the invalid-request constant maps to
                // InvalidRequest; every other one, such as "Server Error", maps to
                // InvalidException.
                string errorMessage = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.InvalidException);
                responseParameter.Message = errorMessage;
                responseParameter.Success = false;
            }
        }


    }

}
