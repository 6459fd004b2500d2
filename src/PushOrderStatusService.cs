/*
 * Provides two lookups of a pushed payment order, each fetching it by order id within the caller's
 * merchant and terminal node. PushOrderStatusService returns the stored fields, including status
 * and timestamps, whatever the status. PushOrderDetailsService returns only the payable details.
 * It refuses orders that are not New or have expired, and adds the original transaction's receipt
 * number when one is linked.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using SOLRANEX.DBHelper;
using System;

namespace SOLRANEX.PayLinkManagement
{
    public class PushOrderStatusService<T, R> : PayLinkOperationBase<T, R>
        where T : PushOrderStatusReq, new()
        where R : PushOrderStatusRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // The lookup also filters by MerchantRefId and NodeId, so an order id from another
            // merchant or terminal gives null and the not-found error.
            var pushedOrder = PushPaymentOrderDBHelper.PushOrderDetail(requestParameter.OrderId, requestMerchant.MerchantRefId, requestTerminal.NodeId);
            if (pushedOrder == null)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.PushedOrderIdNotFound));
            }

            responseParameter.OrderId = pushedOrder.Id;
            responseParameter.AmountTrxn = pushedOrder.Amount;
            responseParameter.Currency = pushedOrder.Currency;
            responseParameter.MerchantReference = pushedOrder.MerchantReference;
            responseParameter.TxnType = pushedOrder.TxnType;
            responseParameter.MobileNumber = pushedOrder.MobileNumber;
            responseParameter.Email = pushedOrder.Email;
            responseParameter.OriginalTxnId = pushedOrder.OriginalTxnId;
            responseParameter.Status = pushedOrder.Status;
            responseParameter.TxnId = pushedOrder.TxnId;
            // Dates use minute precision in yyyyMMddHHmm, the same format PushPaymentOrderService
            // parses. The nullable creation and update times stay null when unset.
            responseParameter.ExpiryDateTime = pushedOrder.ExpiryDateTime.ToString("yyyyMMddHHmm");
            responseParameter.CreationTime = pushedOrder.CreationTime?.ToString("yyyyMMddHHmm");
            responseParameter.UpdateTime = pushedOrder.UpdateTime?.ToString("yyyyMMddHHmm");
            responseParameter.Success = true;

        }

    }
    public class PushOrderDetailsService : PushOrderDetailsService<PushOrderDetailsReq, PushOrderDetailsRes>
    { }
    public class PushOrderDetailsService<T, R> : PayLinkOperationBase<T, R>
    where T : PushOrderDetailsReq, new()
    where R : PushOrderDetailsRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            var pushedOrder = PushPaymentOrderDBHelper.PushOrderDetail(requestParameter.OrderId, requestMerchant.MerchantRefId, requestTerminal.NodeId);
            if (pushedOrder == null)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.PushedOrderIdNotFound));
            }
            // Status is checked before expiry, so an expired order that is no longer New reports
            // its status rather than the expiry error.
            if (pushedOrder.Status != PushPaymentOrderEnums.PushOrderStatus.New)
            {
                throw new SOLRANEXBusinessException(string.Format("Order is {0}",pushedOrder.Status));
            }
            // Compared with local DateTime.Now, the same clock used when the order's default
            // expiry is set.
            if (pushedOrder.ExpiryDateTime < DateTime.Now)
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.PushOrderExpired));
            }
            // A null OriginalTxnId fails this comparison. A linked transaction that cannot be
            // found leaves OriginalTxnRef unset instead of failing.
            if (pushedOrder.OriginalTxnId > 0)
            {
                var txn = TransactionDBHelper.GetTransaction(pushedOrder.OriginalTxnId.Value);
                if (txn != null)
                {
                    responseParameter.OriginalTxnRef = txn.ExternalReceiptNo;
                }
            }
            responseParameter.OrderId = pushedOrder.Id;
            responseParameter.AmountTrxn = pushedOrder.Amount;
            responseParameter.Currency = pushedOrder.Currency;
            responseParameter.MerchantReference = pushedOrder.MerchantReference;
            responseParameter.TxnType = pushedOrder.TxnType;
            responseParameter.MobileNumber = pushedOrder.MobileNumber;
            responseParameter.Email = pushedOrder.Email;
            responseParameter.Success = true;
        }

    }
}
