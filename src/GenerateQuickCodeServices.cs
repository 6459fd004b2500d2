/*
 * Requests a quick code for a merchant terminal from the PWMS host. ExecuteInternal runs a chain
 * of checks, and each one throws a business exception on failure. The ProductId request header
 * must match the bank's configured merchant app name, and the merchant and terminal must be active
 * for the PayByApp channel. The terminal must not be the primary terminal of another merchant, and
 * the merchant must have an SVA account. It then sends a signed request and returns the code,
 * while ExternalResponse and GetResponseForLog keep the code masked in anything serialized for
 * logs.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.CubeMessages.PWMS;
using Common.Message.Framework.core;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Non-generic entry point that fixes the request and response types to the base quick-code
    /// messages.
    /// </summary>
    public class GenerateQuickCodeServices : GenerateQuickCodeServices<GenerateQuickCodeReq, GenerateQuickCodeRes>
    {

    }
    public class GenerateQuickCodeServices<T, R> : PayLinkOperationBase<T, R>
        where T : GenerateQuickCodeReq, new()
        where R : GenerateQuickCodeRes, new()
    {
        protected override void ValidateRequestParam(T requestParameter)
        {
            // Accepts 0 up to 999999999999999 (fifteen nines) inclusive; for example, -1 or
            // 1000000000000000 throws.
            if ((requestParameter.AmountValue < 0) || (requestParameter.AmountValue > 999999999999999))
                throw new SOLRANEXSystemException("Invalid AmountValue.");
        }
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            if (!IsValidMerchantAppName(requestMerchant))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }

            CheckActivityMerchantAndTerminal checkActivity = new CheckActivityMerchantAndTerminal();
            CheckActivityMerchantAndTerminalRes checkActivityMerchantAndTerminalRes = checkActivity.ExecuteOperation(new CheckActivityMerchantAndTerminalReq
            {
                CurrentMerchant = requestMerchant,
                CurrentTerminal = requestTerminal,
                CheckForChannel = Common.Constants.TransactionChannel.PayByApp
            });
            if (!checkActivityMerchantAndTerminalRes.IsValid)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.CommonMessagePartOne, CUBELang.eng));
            }

            //To ensure that the terminalId is not reused as a merchant ID
            var terminalCanBeUsedAsMerchant = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(requestTerminal.NodeId);
            // An empty mapping list passes; a null list, or any primary mapping to a different
            // MerchantRefId, is rejected.
            if (terminalCanBeUsedAsMerchant == null || terminalCanBeUsedAsMerchant.Any(s => s.IsPrimary && s.MerchantRefId != requestMerchant.MerchantRefId))
            {
                throw new SOLRANEXBusinessException(Common.Constants.MwServerConstants.TerminalNotMerchant);
            }

            //Validate that this merchant has a collection account
            if (!requestMerchant.IsSVAAccount)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantQuickCodeTransaction);
            }

            GenerateQuickCodeRequest generateQuickCodeRequest = new GenerateQuickCodeRequest();

            //Compose This Data object 
            Dictionary<string, string> secureHashData = new Dictionary<string, string>();
            // The secure hash covers only the channel ID; merchant, terminal and amount are sent
            // but not hashed.
            secureHashData.Add(SecureHashKeys.ChannelId.ToString(), this.CubePwmsChannelId.ToString());


            string dataToBeHashed = SecureHashGenerator.ComposeData(secureHashData);
            generateQuickCodeRequest.MerchantId = requestParameter.MerchantId;
            generateQuickCodeRequest.TerminalId = requestParameter.TerminalId;
            // Currency is always sent as EGP, whatever the request holds.
            generateQuickCodeRequest.AmountCurrency = "EGP";
            generateQuickCodeRequest.AmountValue = requestParameter.AmountValue;
            generateQuickCodeRequest.ChannelId = this.CubePwmsChannelId;
            generateQuickCodeRequest.SecureHash = SecureHash.GenerateSecureHash(dataToBeHashed, this.CubePwmsSecretKey);
            // The outgoing request, hash included, is kept as ExternalRequest.
            this.ExternalRequest = JsonConvert.SerializeObject(generateQuickCodeRequest);

            GenerateQuickCodeRes generateQuickCodeResponse = SOLRANEX.HostsCommunicatorEngine.PWMSCommunicator.Instance
                               .SendRequest<GenerateQuickCodeRes>(generateQuickCodeRequest, Common.Constants.PWMSCommunicatorActions.GenerateQuickCode, CUBELang.eng);
            // When the host reply is null, this method sets nothing on the response.
            if (generateQuickCodeResponse != null)
            {
                string quickCode = generateQuickCodeResponse.QuickCode;
                // Success is set only when a non-blank code comes back. The host object's code is
                // then overwritten with asterisks so ExternalResponse never holds it, while the
                // local quickCode keeps the real value for the caller.
                if (!string.IsNullOrWhiteSpace(quickCode))
                {
                    responseParameter.Success = true;
                    generateQuickCodeResponse.QuickCode = "******";
                }
                ExternalResponse = JsonConvert.SerializeObject(generateQuickCodeResponse);

                // Message and QuickCode are copied even when the code is blank and Success was not
                // set.
                responseParameter.Message = generateQuickCodeResponse.Message;
                responseParameter.QuickCode = quickCode;
            }
        }
        /// <summary>
        /// Masks QuickCode only while serializing and restores it afterwards; an empty code is
        /// serialized as it is.
        /// </summary>
        protected override string GetResponseForLog(R responseParameter)
        {
            string serializedResponse = string.Empty;

            if (!string.IsNullOrEmpty(responseParameter.QuickCode))
            {
                string realQuickCode = responseParameter.QuickCode;

                responseParameter.QuickCode = "******";
                serializedResponse = JsonConvert.SerializeObject(responseParameter);
                responseParameter.QuickCode = realQuickCode;
            }
            else
            {
                serializedResponse = JsonConvert.SerializeObject(responseParameter);
            }
            return serializedResponse;
        }

        /// <summary>
        /// Returns true only when both the bank-level MerchantAppName setting and the ProductId
        /// header are non-blank and equal ignoring case; a null merchant returns false.
        /// </summary>
        private bool IsValidMerchantAppName(Merchant merchant)
        {
            if (merchant != null)
            {
                var merchantAppName = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MerchantAppName, merchant.BankId);
                // Reads the header from HttpContext.Current, so this check relies on running
                // within an ASP.NET request.
                var requestAppName = System.Web.HttpContext.Current.Request.Headers[MwServerConstants.ProductId];
                if (!string.IsNullOrWhiteSpace(merchantAppName)
                    && !string.IsNullOrWhiteSpace(requestAppName)
                    && requestAppName.ToLower() == merchantAppName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

    }
}
