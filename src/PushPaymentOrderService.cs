/*
 * Creates a pushed payment order for the caller's merchant and terminal. It first validates the
 * amount, currency, expiry and, for refund or inquiry orders, the original transaction. The order
 * is saved with status New. If a merchant user has a notification token, that user gets a push
 * notification with the new order id. The returned order id is the key the status and details
 * services look up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Core;
using Common.Message.CubeMessages.PayLink;
using Common.Exceptions;
using SOLRANEX.DBHelper;
using System.Globalization;
using Common.Constants;
using Common.DbPropertyLayer;
using Newtonsoft.Json;
using Framework.Manager;
using SOLRANEX.UserManagement;

namespace SOLRANEX.PayLinkManagement
{
    public class PushPaymentOrderService : PushPaymentOrderService<PushPaymentOrderReq, PushPaymentOrderRes>
    {
    }
    public class PushPaymentOrderService<T, R> : PayLinkOperationBase<T, R>
    where T : PushPaymentOrderReq, new()
    where R : PushPaymentOrderRes, new()

    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            // Amounts below 1 are rejected, so a fractional amount such as 0.5 fails if the type
            // allows fractions.
            if (requestParameter.AmountTrxn < 1)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidAmount);
            }
            if (requestParameter.Currency == 0)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidCurrency);
            }
            // The currency must match the id of a currency in the cache; 0 is caught earlier with
            // its own error.
            if (!CacheManager.Instance.CurrencyList.Any(x => x.Id == requestParameter.Currency))
            {
                throw new SOLRANEXSystemException(MwServerConstants.CurrencyCodeNotValid);
            }
            DateTime expirationDate;
            // A supplied expiry must parse exactly as yyyyMMddHHmm (invariant culture) and lie
            // strictly after now. A blank expiry defaults to one hour ahead.
            if (!string.IsNullOrWhiteSpace(requestParameter.ExpiryDateTime))
            {
                if (DateTime.TryParseExact(requestParameter.ExpiryDateTime, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out expirationDate) == false)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidDateExpiration);
                }
                if(expirationDate <= DateTime.Now)
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidDateExpiration);
            }
            else
            {
                expirationDate = DateTime.Now.AddHours(1);
            }
           
            // Refund and inquiry orders need a positive original transaction id; a null id counts
            // as 0 and is rejected.
            if ((requestParameter.OriginalTxnId ?? 0) <= 0 && (requestParameter.TxnType == PushPaymentOrderEnums.PushOrderTxnType.Refund || requestParameter.TxnType == PushPaymentOrderEnums.PushOrderTxnType.Inquiry))
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidOriginalTxnId);
            }
            if (requestParameter.TxnType == PushPaymentOrderEnums.PushOrderTxnType.Refund || requestParameter.TxnType == PushPaymentOrderEnums.PushOrderTxnType.Inquiry)
            {
                // GetValueOrDefault cannot yield 0 here because the check above already rejected
                // it. A transaction owned by another merchant gets the same not-found error as a
                // missing one.
                var txn=TransactionDBHelper.GetTransaction(requestParameter.OriginalTxnId.GetValueOrDefault());
                if (txn == null || txn.MerchantRefId != requestMerchant.MerchantRefId)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
                }
                // The original transaction must not itself be of a refund type, so a refund of a
                // refund is refused.
                var txnType = CacheManager.Instance.TransactionTypesList.FirstOrDefault(x => x.TransactionTypeId == txn.TxnTypeId);
                if (txnType.IsRefund)
                    throw new SOLRANEXBusinessException(MwServerConstants.InvalidTransaction);
            }
           
            // The order is saved before any notification, so the id used in the message already
            // exists.
            var orderId=PushPaymentOrderDBHelper.SavePushPaymentOrder(new PushPaymentOrder()
            {
                Amount = requestParameter.AmountTrxn,
                Currency = requestParameter.Currency,
                Email = requestParameter.Email,
                MerchantReference = requestParameter.MerchantReference,
                MobileNumber = requestParameter.MobileNumber,
                OriginalTxnId = requestParameter.OriginalTxnId,
                TxnType = requestParameter.TxnType,
                Status = PushPaymentOrderEnums.PushOrderStatus.New,
                ExpiryDateTime = expirationDate,
                TerminalNodeId = requestTerminal.NodeId,
                MerchantRefId = requestMerchant.MerchantRefId,
                CreationTime = DateTime.Now
            });

            var users = SOLRANEX.DBHelper.UserProfileDBHelper.GetMerchantUserProfiles(requestMerchant.MerchantRefId);
            // Only the first user with a non-null token is notified. With no such user the order
            // is still created and returned.
            var user = users.FirstOrDefault(x => x.FBToken != null);
            if (user != null)
            {
                PushOrderData pushOrderData = new PushOrderData()
                {
                    IsPushOrder = true,
                    OrderId = orderId
                };
                // A null language or "EN" gives English; any other value, for example "FR", gives
                // Arabic.
                var lang = user.Lang != null && user.Lang != CUBELang.EN.ToString() ? CUBELang.AR : CUBELang.EN;
                var requestMsg = GetNotificationMessage(NotificationMessagesEnum.PushOrderCreated, lang);
                // The notification template's {0} placeholder is filled with the new order id.
                requestMsg = String.Format(requestMsg, orderId);
                PushNotificationManager.NotifyAsync(user.FBToken, 0, requestMsg, orderId, lang, orderId.ToString(), JsonConvert.SerializeObject(pushOrderData), "");

            }


            responseParameter.OrderId = orderId;
            responseParameter.Success = true;
        }
    }
}
