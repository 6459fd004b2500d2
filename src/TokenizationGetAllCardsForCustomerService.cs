/*
 * Lists a customer's saved cards from the Braronia tokenization service for the calling merchant.
 * The request must carry a customer id, a session id and a positive amount. The merchant must have
 * tokenization enabled and a linked account whose API key signs the GetAllCards call. The cards
 * returned are reduced to their id and display name.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.BraroniaTokenization;
using Framework.Core;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// Non-generic entry point fixing the request and response types.
    /// </summary>
    public class TokenizationGetAllCardsForCustomerService : TokenizationGetAllCardsForCustomerService<GetAllCardsForCustomerReq, GetAllCardsForCustomerRes>
    {
    }

    public class TokenizationGetAllCardsForCustomerService<T, R> : PayLinkOperationBase<T, R> where T : GetAllCardsForCustomerReq, new()
        where R : GetAllCardsForCustomerRes, new()
    {
        /// <summary>
        /// Marks this operation as callable only from a client id.
        /// </summary>
        public override bool OnlyFromClientId
        {
            get
            {
                return true;
            }
        }

        protected override void CheckRequiredFields(T requestParameter)
        {
            // All three checks run, so every missing field is reported together rather than only
            // the first.
            if (string.IsNullOrWhiteSpace(requestParameter.CustomerId))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidCustomerAccountId);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.SessionId))
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidSessionId);
            }
            if (requestParameter.Amount <= 0)
            {
                errors.Add(InvoiceCloudCommunicatorErrorsConstants.InvalidAmount);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The merchant needs both the tokenized flag and an account id; the id is cast to int
            // for the lookup below.
            if (!requestMerchant.IsTokenized || requestMerchant.TokenizationAccountId is null)
            {
                throw new Exception("Tokenization is not configured for this merchant");
            }

            TokenizationAccount account = TokenizationAccountDBHelper.GetTokenizationAccount((int)requestMerchant.TokenizationAccountId);

            // A missing account or an empty API key is treated the same as an unconfigured
            // merchant.
            if (account is null || string.IsNullOrEmpty(account.ApiKey))
                throw new Exception("Tokenization is not configured for this merchant");

            var request = new AllCardsForCustomerReq()
            {
                Amount = requestParameter.Amount,
                CustomerId = requestParameter.CustomerId,
                SessionId = requestParameter.SessionId
            };

            // The account's API key is passed with the request, so each merchant's call uses its
            // own tokenization credentials.
            AllCardsForCustomerRes res = BraroniaTokenizationCommunicator.Instance.SendRequest<AllCardsForCustomerRes>(request, BraroniaTokenizationCommunicatorControllers.Token, BraroniaTokenizationCommunicatorActions.GetAllCards, RequestLanguage, account.ApiKey);

            // A null or unsuccessful reply throws a generic error; the service's own message is
            // not passed on here.
            if (res is null || !res.Success)
                throw new Exception("Tokenization Request error");

            // An empty list is set first, so a customer with no cards gets an empty list rather
            // than null.
            responseParameter.cardsLists = new List<CardsListData>();

            if (res != null && res.Success && (res.cardsLists?.Any() ?? false))
            {
                // Only CardId and DisplayName are copied from each card returned by the service.
                res.cardsLists.ForEach(s => responseParameter.cardsLists.Add(new CardsListData()
                {
                    CardId = s.CardId,
                    DisplayName = s.DisplayName
                }));
            }
            responseParameter.Success = true;
        }
    }
}
