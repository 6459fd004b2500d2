/*
 * Cancels a payment order on the invoice host. It sends the order id with a Cancelled status and
 * the request language, and records the JSON of both the outgoing message and the reply in
 * ExternalRequest and ExternalResponse. Only the success flag reaches the PayLink response; any
 * other reply field is dropped.
 */
#region Includes
using Common.Constants;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;
using Common.Message.IntegrationMessages.Invoice;
using Newtonsoft.Json;
#endregion

namespace SOLRANEX.PayLinkManagement
{
    public class CancelOrderService : CancelOrderService<CancelOrderReq, CancelOrderRes>
    {
        // Empty Class
    }
    public class CancelOrderService<T, R> : PayLinkOperationBase<T, R>
        where T : CancelOrderReq, new()
        where R : CancelOrderRes, new()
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
            CancelPaymentOrderExReq request = new CancelPaymentOrderExReq();

            request.OrderId = requestParameter.OrderId;
            // The status is fixed here rather than taken from the caller, so this operation can
            // only ask for cancellation, never another status change.
            request.Status = OrderPaymentStatus.Cancelled;

            ExternalRequest = JsonConvert.SerializeObject(request);
            CancelPaymentOrderExRes res = InvoiceCloudCommunicator.Instance.SendRequest<CancelPaymentOrderExRes>(request, InvoiceCloudCommunicatorServices.CancelInvoiceOrder, RequestLanguage);
            ExternalResponse = JsonConvert.SerializeObject(res);
            // A failed reply becomes a business exception carrying the host's message, raised
            // after the reply has already been recorded in ExternalResponse.
            if (!res.Success)
            {
                throw new SOLRANEXBusinessException(res.Message);
            }

            responseParameter.Success = true;
        }
        #endregion
    }
}
