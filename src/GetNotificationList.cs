/*
 * Builds one page of mobile notifications for the requesting user. It loads the stored
 * notifications for that user name and the requested page. It turns each one into a
 * MobileNotification with a message in the request language, a currency label, a formatted amount
 * and transaction-type details looked up in the cache. The list is placed on the response and
 * Success is set. It overrides ExecuteInternal of PayLinkOperationBase, from which RequestUser,
 * RequestLanguage and requestMerchant are taken.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class GetNotificationList<T, R> : PayLinkOperationBase<T, R>
        where T : GetNotificationListReq, new()
        where R : GetNotificationListRes, new()
    {
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            List<UserMobileNotification> results = UserNotificationDBHelper.GetNotificationList(RequestUser.UserName, requestParameter.CurrentPage);
            List<MobileNotification> notifications = new List<MobileNotification>();
            
            // Both are reassigned for every item before use, so no value carries over from one
            // notification to the next.
            decimal amount = 0;
            string currency = null;
            if (results != null && results.Any())
            {
                foreach (UserMobileNotification item in results)
                {
                    amount = AmountConverter.FormatToDecimalAmount(Convert.ToDecimal(item.Amount), item.DecimalPlace);

                    // Stays null when the item has no type id or the cache has no matching entry;
                    // the fields below then fall back to false, 0 and an empty name.
                    TransactionTypes txnType = null;
                    if (item.TxnTypeId.HasValue)
                        txnType = CacheManager.Instance.TransactionTypesList.Where(x => x.TransactionTypeId == item.TxnTypeId.Value).FirstOrDefault();

                    // Without a currency id, the stored name is used, or an empty string if that
                    // name is null; the Arabic constant replaces it only when its upper-cased form
                    // equals the currency constant and the request is in Arabic.
                    currency = !item.CurrencyId.HasValue
                        ? (item.CurrencyName != null ? ((item.CurrencyName.ToUpper() == PWMSCommunicatorConstants.Currency && RequestLanguage == CUBELang.Arabic) ? PWMSCommunicatorConstants.CurrencyAr : item.CurrencyName) : string.Empty)
                        : CurrencyHelper.GetCurrency(item.CurrencyId.ToString());

                    MobileNotification message = new MobileNotification
                    {
                        Id = item.Id,
                        Date = item.Date.ToString("dd/M/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                        Time = item.Date.ToString("HH:mm"),
                        IsSend = requestMerchant.MerchantRefId == item.MerchantRefId && txnType != null ? txnType.IsRefund : false,
                        Message = RequestLanguage == CUBELang.Arabic ? item.MessageAr : item.Message,
                        MobileNumber = item.From,
                        Paid = item.IsPaid,
                        Seen = item.IsSeen,
                        Transaction = new Common.Message.CubeMessages.PayLink.Transaction
                        {
                            ExternalTxnId = item.ExternalTxnId,
                            Currency = currency,
                            Amount = string.Format("{0} {1:N" + item.DecimalPlace.ToString() + "}", currency, amount),
                            TxnAmount = amount,
                            TxnId = item.TransId.HasValue ? item.TransId.Value : 0,
                            From = item.From,
                            FromName = item.FromName,
                            To = !string.IsNullOrWhiteSpace(item.To) ? item.To : item.ToName,
                            ToName = item.ToName,
                            TransactionTypeId = txnType != null ? txnType.TransactionChannel : 0,
                            TransactionTypeName = txnType != null ? CacheManager.Instance.WrapTransactionTypeName(txnType.TransactionTypeId, RequestLanguage) : "",
                        },
                    };

                    notifications.Add(message);
                }
            }
            // Assigned even when no rows came back, so the response carries an empty list rather
            // than null.
            responseParameter.Notifications = notifications;
            responseParameter.Success = true;
        }
        /// <summary>
        /// Returns 0 for ids of zero or less and for any id other than the four message-type
        /// constants below; for example, MT700 yields the Meeza channel value.
        /// </summary>
        private int MapTransactionTypeToChannel(int typeId)
        {
            int channel = 0;
            if (typeId > 0)
            {
                if (typeId == MessageTypeConstants.MT200)
                {
                    channel = (int)TransactionChannel.CreditCard;
                }
                else if (typeId == MessageTypeConstants.MT700)
                {
                    channel = (int)TransactionChannel.Meeza;
                }
                else if (typeId == MessageTypeConstants.MT600)
                {
                    channel = (int)TransactionChannel.E_Voucher;
                }
                else if (typeId == MessageTypeConstants.MT220)
                {
                    channel = (int)TransactionChannel.REWARD;
                }
            }
            return channel;
        }
    }
}
