/*
 * Forwards a payment search to the invoice cloud, scoped to the merchant and terminal that the
 * base operation resolved for the caller. Only the order id, the date range and the paging come
 * from the request. The outgoing request and the reply are both kept as JSON in ExternalRequest
 * and ExternalResponse, and the totals and payment page are copied back on success.
 */
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Common.Constants;
using Framework.Core;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using System;
using System.Collections.Generic;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>Searches, at the invoice cloud, the payments made against the orders of the caller's terminal.</summary>
    public class SearchOrderPaymentsService<T, R> : PayLinkOperationBase<T, R>
        where T : SearchOrderPaymentsReq, new()
        where R : SearchOrderPaymentsRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            var request = new OrderPaymentsSearchExReq
            {
                MerchantId = requestMerchant.MerchantId,
                TerminalId = Convert.ToInt64(requestTerminal.TerminalId),
                OrderId = requestParameter.OrderId,
                PaymentDateFrom = requestParameter.PaymentDateTimeFrom,
                PaymentDateTo = requestParameter.PaymentDateTimeTo,
                PageSize = requestParameter.PageSize,
                CurrentPage = requestParameter.CurrentPage
            };
            // The request is serialized before sending, so the outbound payload is recorded even
            // when the call throws.
            ExternalRequest = JsonConvert.SerializeObject(request);
            var response = InvoiceCloudCommunicator.Instance.SendRequest<OrderPaymentsSearchExRes>(request, InvoiceCloudCommunicatorServices.SearchOrderPaymentsEx, RequestLanguage);
            ExternalResponse = JsonConvert.SerializeObject(response);
            // A failed search becomes a business exception carrying the cloud's message, and no
            // response fields are filled.
            if (!response.Success)
            {
                throw new SOLRANEXBusinessException(response.Message);
            }
            responseParameter.TotalCount = response.TotalCount;
            responseParameter.TotalAmount = response.TotalAmount;
            // A null list becomes an empty one, so callers always receive a list, including when
            // TotalCount is zero.
            responseParameter.PaymentsList = response.PaymentsList ?? new List<OrderPaymentModel>();
            responseParameter.Success = true;
        }
    }
}
