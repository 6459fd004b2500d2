/*
 * Cancels a push payment order. The order is looked up by order id within the calling merchant and
 * terminal node, only a Pending order may change, and its status becomes Cancelled and is saved
 * with a local update time.
 */
using System;
using Framework.Core;
using SOLRANEX.HostsCommunicatorEngine;
using Common.Message.CubeMessages.PayLink;
using Common.Message.CubeMessages;
using Common.Constants;
using Common.Exceptions;
using Common.Message.IntegrationMessages;
using Common.DbPropertyLayer;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;

namespace SOLRANEX.PayLinkManagement
{
    public class CancelPushOrderService : CancelPushOrderService<CancelPushOrderReq, CancelPushOrderRes> { }

    public class CancelPushOrderService<T, R> : PayLinkOperationBase<T, R>
     where T : CancelPushOrderReq, new()
     where R : CancelPushOrderRes, new()
    {
        #region Override
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The lookup is scoped to the merchant reference and terminal node, so another
            // merchant's order is reported as not existing.
            var pushPaymentOrder = PushPaymentOrderDBHelper.PushOrderDetail(requestParameter.OrderId, requestMerchant.MerchantRefId, requestTerminal.NodeId);
            if (pushPaymentOrder == null)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.OrderNotExist));
            }
            // Any other status is refused with its name in the message; cancelling twice gives
            // "Order is Cancelled".
            if (pushPaymentOrder.Status != PushPaymentOrderEnums.PushOrderStatus.Pending)
            {
                throw new SOLRANEXBusinessException(string.Format("Order is {0}", pushPaymentOrder.Status));
            }
            pushPaymentOrder.Status = PushPaymentOrderEnums.PushOrderStatus.Cancelled;
            pushPaymentOrder.UpdateTime = System.DateTime.Now;
            PushPaymentOrderDBHelper.SavePushPaymentOrder(pushPaymentOrder);

            responseParameter.Success = true;
        }

        #endregion

    }

}
