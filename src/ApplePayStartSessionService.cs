/*
 * Gets an Apple Pay merchant session for the calling merchant. It takes the first configured host
 * with the ApplePay message format and checks that both the merchant's bank and the merchant are
 * set up for Apple Pay. It then builds a start-attempt message through a message adapter, sends it
 * to that host, and copies the session fields from the host's JSON reply onto the response.
 * requestMerchant and merchantChannel come from PayLinkOperationBase. ExternalRequest and
 * ExternalResponse are filled here so the outgoing message and the raw reply stay on the
 * operation.
 */
using System;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages;
using System.Linq;
using SOLRANEX.HostsCommunicatorEngine;
using Newtonsoft.Json;
using Common.Message.IntegrationMessages;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using Common.Message.IntegrationMessages.ApplePay;
using Framework.Manager;

namespace SOLRANEX.PayLinkManagement
{
    public class ApplePayStartSessionService : ApplePayStartSessionService<ApplePayStartSessionReq, ApplePayStartSessionRes> { }

    public class ApplePayStartSessionService<T, R> : PayLinkOperationBase<T, R>
        where T : ApplePayStartSessionReq, new()
        where R : ApplePayStartSessionRes, new()
    {
        #region properties
        /// <summary>
        /// Overrides the base flag so this operation always reports true for request logging.
        /// </summary>
        protected override bool LogRequest
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region Override methods

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // If several hosts use the ApplePay format, only the first in HostsList is used.
            var applePayHostSetting = Server.HostsFactory.HostsList.FirstOrDefault(s => s.MessageFormat == MessageFormat.ApplePay);

            // Having no Apple Pay host raises a plain SystemException with HostNotExist, not one
            // of the SOLRANEX exception types used below.
            if (applePayHostSetting == null)
            {
                throw new SystemException(MwServerConstants.HostNotExist);
            }
            if (applePayHostSetting.MessageFormat != MessageFormat.ApplePay)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InValidHostForApplePay);
            }
            // A null BankId is looked up as bank 0. Both a missing configuration and one with
            // IsApplePay off end in MissingBankConfigurationForApplePay.
            var bankConfiguration = Framework.Manager.CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId ?? 0);
            if (bankConfiguration == null || !bankConfiguration.IsApplePay)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MissingBankConfigurationForApplePay);
            }
            // The merchant needs both an Apple Pay account id and the IsApplePay flag; this check
            // is what lets the next line cast ApplePayAccountId without a null.
            if (requestMerchant.ApplePayAccountId == null || !requestMerchant.IsApplePay)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.ApplePayIsNotEnable);
            }
            var applePayAccountInfo = ApplePayAccountDBHelper.GetApplePayAccount((int)requestMerchant.ApplePayAccountId);
            // The null-conditional covers a missing account, so an unknown account and a blank
            // InternalMerchantIdentifier give the same ApplePayIsNotEnable error.
            if (string.IsNullOrWhiteSpace(applePayAccountInfo?.InternalMerchantIdentifier))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.ApplePayIsNotEnable);
            }
            // DomainNames is split on commas with no trimming, so "a.com,b.com" gives two entries
            // but "a.com, b.com" keeps the leading space on the second.
            var additionalData = new SharedReq
            {
                DomainNames = bankConfiguration.DomainNames.Split(',').ToList(),
                EncryptTo = bankConfiguration.EncryptTo,
                InternalMerchantIdentifier = applePayAccountInfo.InternalMerchantIdentifier,
                PartnerMerchantName = bankConfiguration.PartnerMerchantName,
                ApplePayTransactionType = ApplePayConstants.TrasnactionType.StartAttempt
            };
            // The start-attempt transaction type also goes to SendMessage separately, as host
            // configuration, besides the adapter's additional data.
            var applePayConfigurations = new ApplePayConfigurations
            {
                ApplePayTransactionType = ApplePayConstants.TrasnactionType.StartAttempt
            };
            // The transaction request handed to the adapter is empty, so AdditionalData and
            // MerchantChannel are the only request data this method supplies; both are set before
            // ConvertToExternalRequest.
            var messagesAdapter = MessagesAdapter.CreateAdapter(applePayHostSetting.MessageType, applePayHostSetting.MessageFormat);
            messagesAdapter.AdditionalData = additionalData;
            messagesAdapter.MerchantChannel = merchantChannel;
            var externalRequest = messagesAdapter.ConvertToExternalRequest(new ExecuteTransactionReq()
            {
            }, applePayHostSetting.MessageFormat);
            // The serialized outgoing message is stored before sending, so it is recorded even
            // when the send does not succeed.
            ExternalRequest = JsonConvert.SerializeObject(externalRequest);
            var externalResponse = applePayHostSetting.SendMessage(externalRequest, applePayConfigurations);
            // Any routing result other than Success is reported to the caller as a generic
            // try-again error.
            if (externalResponse.RoutingResult != RoutingResult.Success)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.ServerErrorPleaseTryAgain);
            }
            // The reply is cast to SharedRes; its Response string carries the session JSON, and a
            // null or blank value is treated like a routing failure.
            var response = (SharedRes)externalResponse;
            if (string.IsNullOrWhiteSpace(response?.Response))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.ServerErrorPleaseTryAgain);
            }
            ExternalResponse = response.Response;
            // The session JSON is parsed into StartSessionRes, and each field is copied onto the
            // response unchanged under the same name.
            var applePaySession = JsonConvert.DeserializeObject<StartSessionRes>(response.Response);
            responseParameter.displayName = applePaySession.displayName;
            responseParameter.domainName = applePaySession.domainName;
            responseParameter.epochTimestamp = applePaySession.epochTimestamp;
            responseParameter.expiresAt = applePaySession.expiresAt;
            responseParameter.merchantIdentifier = applePaySession.merchantIdentifier;
            responseParameter.nonce = applePaySession.nonce;
            responseParameter.operationalAnalyticsIdentifier = applePaySession.operationalAnalyticsIdentifier;
            responseParameter.retries = applePaySession.retries;
            responseParameter.signature = applePaySession.signature;
            responseParameter.merchantSessionIdentifier = applePaySession.merchantSessionIdentifier;
            responseParameter.Success = true;
        }
        #endregion


    }

}
