/*
 * Opens a payment session for a customer with the Braronia tokenization service and returns its
 * session id. It needs a customer id and a positive amount. It uses the merchant's linked
 * tokenization account, with the same configuration checks as the card-listing operation. The
 * request is sent as a CreateUserPaymentSession call signed with that account's API key.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.BraroniaTokenization;
using Framework.Core;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using System;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Non-generic entry point fixing the request and response types.
    /// </summary>
    public class TokenizationGetSessionForCustomerService : TokenizationGetSessionForCustomerService<GetSessionForCustomerReq, GetSessionForCustomerRes>
    {
    }

    public class TokenizationGetSessionForCustomerService<T, R> : PayLinkOperationBase<T, R> where T : GetSessionForCustomerReq, new()
          where R : GetSessionForCustomerRes, new()
    {     
        protected override void CheckRequiredFields(T requestParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.CustomerId))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidCustomerAccountId);
            }
            if (requestParameter.Amount <= 0)
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidAmount);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Both the tokenized flag and a non-null account id are required before the account
            // can be looked up.
            if (!requestMerchant.IsTokenized || requestMerchant.TokenizationAccountId is null)
            {
                throw new Exception("Tokenize is not configured for this merchant");
            }

            TokenizationAccount account = TokenizationAccountDBHelper.GetTokenizationAccount((int)requestMerchant.TokenizationAccountId);

            if (account is null || string.IsNullOrEmpty(account.ApiKey))
                throw new Exception("Tokenize is not configured for this merchant");

            var request = new CreatePaymentSessionReq()
            {
                Amount = requestParameter.Amount,
                CustomerId = requestParameter.CustomerId
            };


            // Sends the customer and amount as CreateUserPaymentSession, authenticated with the
            // merchant's own API key.
            CreatePaymentSessionRes res = BraroniaTokenizationCommunicator.Instance.SendRequest<CreatePaymentSessionRes>(request, BraroniaTokenizationCommunicatorControllers.Token, BraroniaTokenizationCommunicatorActions.CreateUserPaymentSession, RequestLanguage, account.ApiKey);

            // Unlike the card listing, the service's message is surfaced when present, falling
            // back to a generic text when the reply is null or has no message.
            if (res is null || !res.Success)
                throw new Exception(res?.Message ?? "Tokenization Request error");

            // The session id from the service is passed to the caller unchanged.
            responseParameter.SessionId = res.SessionId;
            responseParameter.Success = true;
        }
    }
}
