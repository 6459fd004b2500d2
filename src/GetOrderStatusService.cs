/*
 * Asks the invoice cloud host for an order's status and maps the answer into the response.
 * CallINVCHost builds a status inquiry from the order id and the current local time and signs it.
 * It sends the inquiry through the shared InvoiceCloudCommunicator instance in the request
 * language, then copies the status, code, reference and source fields back. A failed host answer
 * becomes a business exception carrying the host's message. Request logging is turned off for this
 * operation.
 */
using System;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;
using Newtonsoft.Json;
using SOLRANEX.LookupManagement;
using SOLRANEX.Security;
using Common.Constants;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Common.Exceptions;

namespace SOLRANEX.PayLinkManagement
{
    public class GetOrderStatusService : GetOrderStatusService<GetOrderStatusReq, GetOrderStatusRes>
    {

    }
    public class GetOrderStatusService<T, R> : PayLinkOperationBase<T, R>
              where T : Common.Message.CubeMessages.PayLink.GetOrderStatusReq, new()
              where R : Common.Message.CubeMessages.PayLink.GetOrderStatusRes, new()
    {
        protected override bool LogRequest
        {
            get
            {
                return false;
            }
        }
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            // Convert.ToInt64 throws on an order id it cannot turn into a 64-bit number, so
            // nothing is sent in that case. The timestamp is local time formatted as yyMMddHHmmss.
            var request = new OrderStatusInqExReq()
            {
                OrderId = Convert.ToInt64(requestParameter.OrderId),
                TxnDateTime = DateTime.Now.ToString("yyMMddHHmmss")
            };
            // The HMAC is taken from the request object, so it must stay after the initializer has
            // set OrderId and TxnDateTime.
            request.hmac = InvoiceCloudCommunicator.Instance.GetOrderStatusHmac(request);
            var response = InvoiceCloudCommunicator.Instance.SendRequest<OrderStatusInqExRes>(request, InvoiceCloudCommunicatorServices.GetOrderStatus, this.RequestLanguage);
            // No response field is written on failure; the exception carries the host's message as
            // is.
            if (!response.Success)
            {
                throw new SOLRANEXBusinessException(response.Message);
            }
            responseParameter.OrderStatus = response.OrderStatus;
            // The status code is passed on as text rather than in its original type.
            responseParameter.OrderStatusCode = response.OrderStatusCode.ToString();
            responseParameter.TransactionRefNo = response.TransactionRefNo;
            // NetworkReference and PaidThrough repeat TransactionRefNo and BraroNiaTxnSource under
            // a second name in the response.
            responseParameter.NetworkReference = responseParameter.TransactionRefNo;
            responseParameter.BraroNiaTxnSource = response.BraroNiaTxnSource;
            responseParameter.PaidThrough = responseParameter.BraroNiaTxnSource;
            responseParameter.Success = true;
        }

    }
}
