/*
 * Emails a receipt in four steps: check for a recipient, fetch the receipt through
 * FetchCustomerReceipt in the request language, fill the localized subject and body templates,
 * then send one email. Errors from the fetch are passed through unchanged. Success is set only
 * when SendEmail reports true.
 */
using Common.Constants;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>Mails the receipt of one of the merchant's transactions (by TransactionId, else ExternalReceiptNo) to EmailTo.</summary>
    public class SendReceipt : CubeOperationBase<SendtransactionReceiptReq, SendtransactionReceiptRes>
    {
        protected override void Execute(SendtransactionReceiptReq requestParameter, SendtransactionReceiptRes responseParameter)
        {
            if (string.IsNullOrWhiteSpace(requestParameter.EmailTo))
            {
                // A missing recipient is reported with the required-field message naming EmailTo,
                // before any lookup runs.
                responseParameter.Errors.Add(string.Format(MwServerConstants.RequestFieldsRequiredError, nameof(requestParameter.EmailTo)));
                return;
            }
            var receipt = new FetchCustomerReceipt { RequestLanguage = RequestLanguage }.ExecuteOperation(new FetchCustomerReceiptReq
            {
                TransactionId = requestParameter.TransactionId > 0 ? requestParameter.TransactionId.ToString() : null,
                ExternalReceiptNo = requestParameter.ExternalReceiptNo,
                MerchantId = requestParameter.MerchantId
            });
            if (receipt.Success != SuccessEnum.Success)
            {
                responseParameter.Errors.AddRange(receipt.Errors);
                return;
            }
            // Subject template arguments are {0} the receipt number and {1} the merchant name.
            string subject = string.Format(GetNotificationMessage(NotificationMessagesEnum.TransactionReceiptEmailSubject, RequestLanguage), receipt.ReceiptNo, receipt.MerchantName);
            var currency = CacheManager.Instance.CurrencyList.FirstOrDefault(c => c.Id == receipt.CurrencyId);
            // Body arguments in order are currency code, amount, merchant name, transaction time,
            // receipt number and pay link. The stored amount is in minor units and is converted
            // with the currency's decimal places, or 2 when the currency is not cached. For
            // example, 1250 at 2 places becomes 12.50 under format N2.
            string body = string.Format(GetNotificationMessage(NotificationMessagesEnum.TransactionReceiptEmailBody, RequestLanguage),
                currency?.Code, SOLRANEX.Utilities.AmountConverter.ConvertFromPiaster(receipt.TransTotalAmount, currency?.DecimalPlace ?? 2).ToString("N" + (currency?.DecimalPlace ?? 2)),
                receipt.MerchantName, receipt.TransactionDateTime, receipt.ReceiptNo, receipt.NotificationObject.PayLink);
            // A false result from SendEmail adds no error, so the response simply stays
            // unsuccessful.
            if (SendEmail(requestParameter.EmailTo, subject, body, false, null))
            {
                responseParameter.Success = SuccessEnum.Success;
            }
        }
    }
}
