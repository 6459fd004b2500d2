/*
 * Sends one SMS for a pay-link operation, choosing and filling its text from the caller's message,
 * bank-configured templates and an optional customer receipt. ExecuteInternal first picks a
 * template by notification type and language when no text is given. When a receipt number or
 * transaction id is supplied, it fetches the receipt, which can replace both the text and the
 * notification data. Transaction-type messages are then filled by ComposeSMS from receipt fields,
 * and other types through ReplaceMailTemplete. Bank notification fields are gathered along the way
 * and sent with the SMS only when the bank has a notification host configured.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.BankNotificationManagement;
using Common.Message.CubeMessages.PayLink;
using Common.Message.TransactionMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class SendSmsService : SendSmsService<SendSmsReq, SendSmsRes>
    {
    }

    public class SendSmsService<T, R> : PayLinkOperationBase<T, R> where T : SendSmsReq, new() where R : SendSmsRes, new()
    {
        protected override void CheckRequiredFields(T requestParameter)
        {
            // The mobile number is always required.
            if (string.IsNullOrWhiteSpace(requestParameter.MobileNumber))
            {
                errors.Add(MwServerConstants.MobileNumber);
            }
            // The text check fails only when all four text sources are missing, since a template
            // or receipt can supply the message instead.
            if (string.IsNullOrWhiteSpace(requestParameter.SmsMessage) && requestParameter.NotificationData == null && string.IsNullOrWhiteSpace(requestParameter.ExternalReceiptNo) && string.IsNullOrWhiteSpace(requestParameter.TransactionId))
            {
                errors.Add(MwServerConstants.SMSText);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            string smsMessage = requestParameter.SmsMessage;
            string merchantName = null;
            string merchantRefId = null;
            string terminalNodeId = null;
            string transAmount = null;
            string action = null;
            string payLinkUrl = null;
            string externalReceiptNo = null;
            string transactionId = null;
            string cardHolderName = null;
            string maskCard = null;
            DateTime transactionDateTime = DateTime.MinValue;
            string payerName = null;
            string merchantMessage = null;
            if (requestParameter.NotificationData != null)
            {
                merchantName = requestMerchant?.MerchantName;
                merchantRefId = requestMerchant?.MerchantRefId.ToString();
                terminalNodeId = requestTerminal?.NodeId.ToString();
                transAmount = requestParameter?.NotificationData?.TransactionAmount;
                externalReceiptNo = requestParameter?.NotificationData.PaymentRefNumber;
                // A template is looked up only when the caller sent no text. Request and Receipt
                // types pick the Arabic or English template from RequestLanguage, Transaction uses
                // one template, and a blank template leaves the message empty.
                if (string.IsNullOrWhiteSpace(smsMessage))
                {
                    if (requestParameter.NotificationData.NotificationType == NotificationType.Request)
                    {
                        var textMessage = SysConfigurationManager.GetConfParameterValue(RequestLanguage == CUBELang.Arabic ? ConfParameterConstants.OrderRequestARSMSTemplate : ConfParameterConstants.OrderRequestENSMSTemplate, bankId);
                        if (!string.IsNullOrWhiteSpace(textMessage))
                        {
                            smsMessage = textMessage;
                        }
                    }
                    else if (requestParameter.NotificationData.NotificationType == NotificationType.Receipt)
                    {
                        var textMessage = SysConfigurationManager.GetConfParameterValue(RequestLanguage == CUBELang.Arabic ? ConfParameterConstants.OrderPaymentARSMSTemplate : ConfParameterConstants.OrderPaymentENSMSTemplate, bankId);
                        if (!string.IsNullOrWhiteSpace(textMessage))
                        {
                            smsMessage = textMessage;
                        }
                    }
                    else if (requestParameter.NotificationData.NotificationType == NotificationType.Transaction)
                    {
                        var textMessage = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.TransactionSMSTemplate, bankId);
                        if (!string.IsNullOrWhiteSpace(textMessage))
                        {
                            smsMessage = textMessage;
                        }
                    }
                    // The "Customer" fallback for the payer name is applied only when the text
                    // came from a template, not when the caller supplied it.
                    if (string.IsNullOrWhiteSpace(requestParameter.NotificationData.PayerName))
                        requestParameter.NotificationData.PayerName = "Customer";
                }
                payLinkUrl = requestParameter.NotificationData.PayLink;
                merchantName = requestMerchant?.MerchantName;
                merchantRefId = requestMerchant?.MerchantRefId.ToString();
                terminalNodeId = requestTerminal?.NodeId.ToString();
                transAmount = requestParameter?.NotificationData?.TransactionAmount;
                // The second pass over these values takes the receipt number from the request, not
                // from the notification data. The action is PaymentLinkRequest for Request types
                // and Sale for any other type.
                externalReceiptNo = requestParameter?.ExternalReceiptNo;
                action = requestParameter.NotificationData.NotificationType == NotificationType.Request ? BankNotificationManagementConstants.PaymentLinkRequest : BankNotificationManagementConstants.Sale;
                payerName = requestParameter?.NotificationData?.PayerName;
                merchantMessage = requestParameter?.NotificationData?.Description;
            }
            FetchCustomerReceiptRes receipt = null;
            // A receipt number or transaction id switches the message into receipt mode. Its
            // values below overwrite the notification fields set above.
            if (!string.IsNullOrWhiteSpace(requestParameter.ExternalReceiptNo) || !string.IsNullOrWhiteSpace(requestParameter.TransactionId))
            {
                var fetchCustomerReceipt = new FetchCustomerReceipt
                {
                    AllowAnonymous = true,
                    RequestLanguage = RequestLanguage
                };
                var fetchCustomerReceiptReq = new FetchCustomerReceiptReq
                {
                    ExternalReceiptNo = requestParameter.ExternalReceiptNo,
                    TransactionId = requestParameter.TransactionId
                };
                // The receipt is fetched when a payment template exists for the language, or
                // always for Transaction notifications. If neither holds, receipt stays null and
                // the fields below become null.
                var message = SysConfigurationManager.GetConfParameterValue(RequestLanguage == CUBELang.Arabic ? ConfParameterConstants.OrderPaymentARSMSTemplate : ConfParameterConstants.OrderPaymentENSMSTemplate, bankId);
                if (!string.IsNullOrWhiteSpace(message) || requestParameter.NotificationData?.NotificationType == NotificationType.Transaction)
                {
                    receipt = fetchCustomerReceipt.ExecuteOperation(fetchCustomerReceiptReq);
                    // A failed lookup aborts the send with TransactionNotFound instead of sending
                    // an SMS without receipt data.
                    if (receipt.Success != SuccessEnum.Success)
                        throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
                    // Except for Transaction notifications, the payment template replaces the
                    // message and the receipt's notification object replaces the request's data,
                    // even if the caller supplied text.
                    if (requestParameter.NotificationData == null || requestParameter.NotificationData.NotificationType != NotificationType.Transaction)
                    {
                        smsMessage = message;
                        requestParameter.NotificationData = receipt.NotificationObject;
                    }
                }
                merchantName = receipt?.MerchantName;
                merchantRefId = receipt?.MerchantRefId.ToString();
                terminalNodeId = receipt?.TerminalNodeId.ToString();
                action = BankNotificationManagementConstants.SendReceipt;
                // The "0" format writes the total with no decimal places, so 1500 gives "1500".
                transAmount = receipt?.TransTotalAmount.ToString("0");
                externalReceiptNo = receipt?.ReceiptNo;
                transactionId = receipt?.TransactionId.ToString();
                cardHolderName = receipt?.CardHolderName;
                maskCard = receipt?.MaskCard;
                // Without a receipt the transaction time falls back to DateTime.MinValue, the same
                // value the notification would carry if no receipt was ever sought.
                transactionDateTime = receipt != null ? receipt.TransactionDateTime : DateTime.MinValue;
            }
            if (requestParameter.NotificationData != null)
            {
                // Transaction messages need a receipt and are composed from its fields. Other
                // types use ReplaceMailTemplete. With no notification data the text is sent as it
                // stands.
                if (requestParameter.NotificationData.NotificationType == NotificationType.Transaction)
                {
                    if (receipt == null)
                        throw new SOLRANEXBusinessException(MwServerConstants.TransactionNotFound);
                    smsMessage = ComposeSMS(smsMessage, requestParameter.MerchantId, receipt);
                }
                else
                    smsMessage = smsMessage.ReplaceMailTemplete(requestParameter.NotificationData);
            }
            BankNotificationModel bankNotification = null;
            if (bankId.HasValue)
            {
                var bankConfiguration = CacheManager.Instance.GetBankConfiguration(bankId.GetValueOrDefault());
                // As for email, a notification model is built only when the cached bank
                // configuration has HostRefIdForNotification above zero. MerchantId and TerminalId
                // are converted to strings here.
                if (bankConfiguration != null && bankConfiguration.HostRefIdForNotification.GetValueOrDefault() > 0)
                {
                    bankNotification = new BankNotificationModel
                    {
                        MerchantId = requestParameter?.MerchantId.ToString(),
                        TerminalId = requestParameter?.TerminalId.ToString(),
                        MerchantName = merchantName,
                        MerchantRefId = merchantRefId,
                        TerminalNodeId = terminalNodeId,
                        Action = action,
                        TransactionAmount = transAmount,
                        ExternalReceiptNo = externalReceiptNo,
                        PayLinkUrl = payLinkUrl,
                        TransactionId = transactionId,
                        CardHolderName = cardHolderName,
                        MaskCard = maskCard,
                        TransactionDateTime = transactionDateTime,
                        PayerName = payerName,
                        MerchantMessage = merchantMessage
                    };
                }
            }
            // The final text is passed twice, together with the current communication log and the
            // optional notification. The result becomes the response's Success.
            responseParameter.Success = SendSms(requestParameter.MobileNumber, smsMessage, smsMessage, CurrCommunicationLog, bankId, bankNotification);
        }

        /// <summary>
        /// Fills token placeholders in the message from a receipt, and returns a blank message
        /// unchanged. Callers pass a non-null receipt. The receipt object itself is changed: the
        /// masked card is trimmed, and a null merchant name or receipt number becomes empty.
        /// </summary>
        public string ComposeSMS(string smsMessage, string merchantId, FetchCustomerReceiptRes receipt)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(smsMessage))
                {
                    if (receipt.MaskCard.Length > 4)
                    {
                        // Only the last four characters of the masked card are kept, so a
                        // 16-character mask ending in 1234 becomes "1234". Masks of four
                        // characters or fewer stay as they are.
                        receipt.MaskCard = receipt.MaskCard.Substring(receipt.MaskCard.Length - 4);
                    }
                    smsMessage = smsMessage.Replace(MiGSConstants.CRD, receipt.MaskCard);
                    // First throws when no cached currency matches the receipt's CurrencyId. The
                    // catch below then logs and rethrows that exception.
                    var currency = CacheManager.Instance.CurrencyList.First(s => s.Id == receipt.CurrencyId);
                    smsMessage = smsMessage.Replace(MiGSConstants.CUR, currency.Describtion);
                    // The currency's decimal places build a numeric format string, so 2 gives "N2"
                    // and 1234.5 formats as "1,234.50" under a culture that uses those separators.
                    var decimalFormat = "N" + currency.DecimalPlace.ToString();
                    var amount = String.Format("{0:" + decimalFormat + "}", AmountConverter.ConvertFromPiaster(receipt.TransTotalAmount, currency.DecimalPlace));
                    smsMessage = smsMessage.Replace(MiGSConstants.AMT, amount);
                    receipt.MerchantName = string.IsNullOrWhiteSpace(receipt.MerchantName) ? string.Empty : receipt.MerchantName;
                    smsMessage = smsMessage.Replace(MiGSConstants.MN, receipt.MerchantName);
                    smsMessage = smsMessage.Replace(MiGSConstants.MID, merchantId);
                    receipt.ReceiptNo = string.IsNullOrWhiteSpace(receipt.ReceiptNo) ? string.Empty : receipt.ReceiptNo;
                    smsMessage = smsMessage.Replace(MiGSConstants.RN, receipt.ReceiptNo);
                    // The "H:m d-M-yyyy" pattern writes hour, minute, day and month without
                    // leading zeros, so 9:05 appears as "9:5".
                    smsMessage = smsMessage.Replace(MiGSConstants.DT, receipt.TransactionDateTime.ToString("H:m d-M-yyyy"));
                    var shortenReceiptUrlWithRoot = string.Empty;
                    // The receipt link is built only when the message contains the
                    // MiGSConstants.RL token and the receipt has a token. The root URL comes from
                    // the BraroNiaRoot parameter.
                    if (smsMessage.Contains(MiGSConstants.RL) && !string.IsNullOrWhiteSpace(receipt.ReceiptToken))
                    {
                        string root = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BraroNiaRoot);
                        var longReceiptURL = string.Format(MwServerConstants.ReceiptLongURLFormat, root, receipt.ReceiptToken);
                        var shortReceiptURL = UrlShortenerManager.GetShortUrl(longReceiptURL);
                        if (!string.IsNullOrWhiteSpace(shortReceiptURL))
                        {
                            shortenReceiptUrlWithRoot = string.Format(MwServerConstants.ReceiptShortURLFormat, root, shortReceiptURL);
                        }
                        else
                        {
                            // If the shortener returns nothing, the full long URL is used so the
                            // message still carries a working link.
                            shortenReceiptUrlWithRoot = longReceiptURL;
                        }
                    }
                    // Without a link the token is replaced by an empty string, so it never reaches
                    // the recipient.
                    smsMessage = smsMessage.Replace(MiGSConstants.RL, shortenReceiptUrlWithRoot);
                }
            }
            catch (Exception ex)
            {
                // Any failure during composition is logged here before being rethrown to the
                // caller, which then sends no SMS.
                LogManager.LogException(ex);
                throw ex;
            }
            return smsMessage;
        }
    }
}
