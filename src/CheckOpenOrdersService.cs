/*
 * Looks up the most recent order for a terminal on the invoice host and maps it onto the PayLink
 * response. The host's amount is rescaled using the decimal fraction of the currency the host
 * reports. Both the outgoing message and the reply are recorded as JSON before the success check,
 * and any failure surfaces as a business exception with the host's message.
 */
#region Includes
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using System;
using Common.Message.IntegrationMessages.Invoice;
using Newtonsoft.Json;
#endregion

namespace SOLRANEX.PayLinkManagement
{
    public class CheckOpenOrdersService : CheckOpenOrdersService<CheckOpenOrdersReq, CheckOpenOrdersRes>
    {
        // Empty Class
    }
    public class CheckOpenOrdersService<T, R> : PayLinkOperationBase<T, R>
        where T : CheckOpenOrdersReq, new()
        where R : CheckOpenOrdersRes, new()
    {
        #region Methods

        /*********************INVOICE Calling************************************/
        /// <summary>
        /// Function to call the Invoice host and return result
        /// </summary>
        /// <param name="requestParameter"></param>
        /// <param name="responseParameter"></param>
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            GetLastOrderExReq request = new GetLastOrderExReq();

            // Convert.ToInt64 turns the request's terminal id into the numeric form the host
            // message holds; a value it cannot convert raises an exception before the host is
            // called.
            request.TerminalId = Convert.ToInt64(requestParameter.TerminalId);

            ExternalRequest = JsonConvert.SerializeObject(request);
            GetLastOrderExRes res = InvoiceCloudCommunicator.Instance.SendRequest<GetLastOrderExRes>(request, InvoiceCloudCommunicatorServices.GetLastOrder, RequestLanguage);

            ExternalResponse = JsonConvert.SerializeObject(res);

            if (!res.Success)
            {
                throw new SOLRANEXBusinessException(res.Message);
            }

            // The decimal fraction is looked up from the currency in the host reply, not from the
            // request, and is passed with the host amount to ConvertToPiaster to produce
            // AmountTrxn.
            int decimalFraction = CurrencyManagement.GetDecimalFraction(res.Currency);
            responseParameter.AmountTrxn = AmountConverter.ConvertToPiaster(res.Amount, decimalFraction);
            // The host's biller reference number is exposed as MerchantReference, and TxnDateTime
            // as CreationDateTime.
            responseParameter.MerchantReference = res.BillerRefNumber;
            responseParameter.Currency = res.Currency;
            responseParameter.OrderId = res.OrderId;
            responseParameter.PayerName = res.PayerName;
            responseParameter.CreationDateTime = res.TxnDateTime;

            responseParameter.Success = true;
        }
        #endregion
    }
}
