/*
 * Signs a user in through the identity service, first resolving the merchant and default terminal
 * tied to the user name as a MoMoPay number. ValidateRequest requires a user name and at least one
 * of an encrypted or a clear password, and records the outcome in isRequestValid for Execute to
 * check. Execute picks and decrypts the password, looks up the merchant and terminal identifiers,
 * and sends them with the credentials. It then copies the token, role and name of a successful
 * reply into the response. Identity-service messages reach the caller as business errors; other
 * failures are mapped through GetErrorMessage.
 */
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Identity;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class MOMOPayLoginAccountService : MOMOPayLoginAccountService<AccountLoginReq, AccountLoginRes>
    {
        public MOMOPayLoginAccountService()
        {
        }
    }

    public class MOMOPayLoginAccountService<T, R> : CubeOperationBase<T, R>
    where T : AccountLoginReq, new()
    where R : AccountLoginRes, new()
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

                // The password check fails only when both forms are blank; either one alone is
                // enough.
                if (string.IsNullOrWhiteSpace(requestParameter.Password) && string.IsNullOrWhiteSpace(requestParameter.ClearPassword))
                {
                    errors.Add(MwServerConstants.Password);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.UserName))
                {
                    errors.Add(MwServerConstants.UserName);
                }

                // With both fields missing, the logged message names both, comma-separated.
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

                string _password = null;
                // A non-blank Password takes precedence and is decrypted with AesGcm256;
                // ClearPassword is used only when Password is blank.
                _password = string.IsNullOrWhiteSpace(requestParameter.Password) ? requestParameter.ClearPassword : AesGcm256.decrypt(requestParameter.Password);

                // A blank result, including one produced by decryption, raises a plain exception
                // that surfaces as the InvalidException message.
                if (string.IsNullOrWhiteSpace(_password))
                {
                    throw new Exception("Invalid Password");
                }

                string merchantId = null;
                string terminalId = null;

                // The user name doubles as the MoMoPay number; when no merchant matches, both
                // identifiers stay null and the login still goes ahead.
                var merchant = MerchantDBHelper.GetMerchantByMoMoPayNumber(requestParameter.UserName);
                if (merchant != null)
                {
                    // The "0" format writes the identifier as plain digits with no group
                    // separators.
                    merchantId = merchant.MerchantId.ToString("0");
                    // Only the merchant's default terminal is used; with none, the terminal
                    // identifier stays null.
                    var terminal = TerminalDBHelper.GetOneDefaultTerminalByMerchantRefId(merchant.MerchantRefId);
                    if (terminal != null)
                    {
                        terminalId = terminal.TerminalId.ToString("0");
                    }
                }

                var identityRequest = new UserLoginRequest()
                {
                    Password = _password,
                    Username = requestParameter.UserName,
                    MerchantId = merchantId,
                    TerminalId = terminalId
                };
                AccountLoginRes identityRes = IdentityCommunicator.Instance.SendRequest<AccountLoginRes>(identityRequest, IdentityCommunicatorActions.UserLogin, RequestLanguage);
                if (identityRes == null || !identityRes.Success)
                {
                    if (!String.IsNullOrWhiteSpace(identityRes?.Message))
                        throw new SOLRANEXBusinessException(identityRes.Message);
                    else
                        throw new Exception("Server Error");
                }
                responseParameter.AuthToken = identityRes.AuthToken;
                responseParameter.Success = identityRes.Success;
                responseParameter.Role = identityRes.Role;
                responseParameter.Name = identityRes.Name;
                responseParameter.Message = identityRes.Message;

                // Merchant and terminal come from the local lookup, not from the identity reply.
                responseParameter.MerchantId = merchantId;
                responseParameter.TerminalId = terminalId;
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
