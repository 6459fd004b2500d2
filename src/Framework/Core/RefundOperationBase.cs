/*
 * Records a refund the host has already approved. A refund Transaction is built from the original,
 * using the refund type of the original's channel, and saved. The original is then re-read, marked
 * refunded and given the added amount. Any RefundTransactionDetails are stored against the new
 * refund's id, and the merchant's app users are told. Notification runs last inside its own try,
 * so a failure there is only logged against the current communication log and never undoes or
 * hides the refund already stored.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace Framework.Core
{
    /// <summary>An operation that refunds a transaction at a host and stores what the host approved.</summary>
    public abstract class RefundOperationBase<T, R> : CubeOperationBase<T, R> where T : class where R : class, new()
    {
        /// <summary>
        /// Stores an approved refund of Amount (minor units) of the original transaction, with the refund type of its channel,
        /// marks the original refunded, keeps why and by whom it was made, and tells the merchant's app users.
        /// </summary>
        protected Transaction StoreRefund(Transaction original, long amount, RefundTransactionDetails details, string externalReceiptNo,
            decimal? rrn = null, string authCode = null)
        {
            var refund = new Transaction
            {
                MerchantRefId = original.MerchantRefId,
                TerminalNodeId = original.TerminalNodeId,
                TxnTypeId = TransactionTypeUtility.RefundTypeOf(original.TxnTypeId),
                TransactionMethodId = original.TransactionMethodId,
                Amount = amount,
                CurrencyId = original.CurrencyId,
                ResponseCode = (int)ResponseCode.SUCCESSFUL_TRANSACTION,
                CardNo = original.CardNo,
                CardHolderName = original.CardHolderName,
                Mobile = original.Mobile,
                HostRefId = original.HostRefId,
                RRN = rrn,
                AuthCode = authCode,
                ExternalReceiptNo = externalReceiptNo,
                OriginalTxnId = original.ID,
                AggregatorId = original.AggregatorId,
                Date = DateTime.Now
            };
            // SaveTransaction returns the new row id. It goes on the refund and also into
            // TransactionLogId, so this operation's later logging points at the refund row and not
            // at the original.
            refund.ID = TransactionLogId = TransactionDBHelper.SaveTransaction(refund);
            // The original is re-read by id, not updated through the passed object, so the amount
            // is added to the stored running total. For example, 3000 already refunded plus an
            // amount of 2000 stores 5000.
            var stored = TransactionDBHelper.GetTransaction(original.ID);
            stored.IsRefunded = true;
            stored.TotalAmountRefunded += amount;
            TransactionDBHelper.SaveTransaction(stored);
            if (details != null)
            {
                // Details can only be saved once the refund has its id. Here OriginalTxnId is set
                // to the refund's id, not to the original transaction's id.
                details.OriginalTxnId = refund.ID;
                RefundTransactionDetailsDBHelper.SaveRefundTransactionDetails(details);
            }
            try
            {
                Notify(refund, stored);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, CurrCommunicationLog);
            }
            return refund;
        }

        /// <summary>Stores the notification of the refund for the merchant's users and pushes it to the first with a push token.</summary>
        private void Notify(Transaction refund, Transaction original)
        {
            // The stored minor-unit amount is converted with the currency's decimal places and
            // formatted with the same number of decimals ("N2" for a two-place currency), so the
            // text matches how the currency is written.
            int decimalPlaces = CurrencyManagement.GetDecimalFraction(refund.CurrencyId);
            string amount = AmountConverter.ConvertFromPiaster(refund.Amount, decimalPlaces).ToString("N" + decimalPlaces);
            // The customer is named by card holder name when it has text, else by card number,
            // else by mobile. The same value fills ToName and the message's second placeholder.
            string to = !string.IsNullOrWhiteSpace(refund.CardHolderName) ? refund.CardHolderName : refund.CardNo ?? refund.Mobile;
            var notification = new UserNotification
            {
                Date = DateTime.Now,
                TransId = refund.ID,
                MerchantRefId = refund.MerchantRefId,
                From = original.MerchantId.ToString("0"),
                FromName = MerchantDBHelper.GetMerchant(refund.MerchantRefId.Value)?.MerchantName,
                To = refund.CardNo ?? refund.Mobile,
                ToName = to,
                Message = string.Format(GetNotificationMessage(NotificationMessagesEnum.MerchantRefunded, CUBELang.en),
                    CurrencyHelper.GetCurrency(refund.CurrencyId.ToString()) + " " + amount, to),
                MessageAr = string.Format(GetNotificationMessage(NotificationMessagesEnum.MerchantRefunded, CUBELang.ar),
                    CurrencyHelper.GetCurrency(refund.CurrencyId.ToString(), CUBELang.ar) + " " + amount, to)
            };
            // The notification is saved before any push so that its id can travel with the push
            // message.
            notification.Id = UserNotificationDBHelper.SaveNotification(notification);
            // Only the first profile of the merchant with a non-null FBToken gets a push. When
            // none has a token, the notification is only stored.
            var user = UserProfileDBHelper.GetMerchantUserProfiles(refund.MerchantRefId.Value).FirstOrDefault(u => u.FBToken != null);
            if (user != null)
            {
                // A null Lang selects English. Any other value that is not exactly "en" selects
                // the Arabic text and language.
                bool arabic = user.Lang != null && user.Lang != CUBELang.en.ToString();
                // NotifyAsync is not awaited. Its task catches and logs its own failures, so the
                // refund flow never waits on the push service.
                PushNotificationManager.NotifyAsync(user.FBToken, refund.TxnTypeId, arabic ? notification.MessageAr : notification.Message, notification.Id,
                    arabic ? CUBELang.ar : CUBELang.en, refund.ID.ToString());
            }
        }
    }
}
