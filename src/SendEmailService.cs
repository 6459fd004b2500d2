/*
 * Sends one email for a pay-link operation, with an optional document attachment or inline header
 * image and an optional bank notification. ExecuteInternal first turns the Base64 attachment into
 * a mail Attachment or a LinkedResource. When notification data is present, it swaps in
 * bank-configured subject and body templates by notification type and may refresh the data from a
 * fetched customer receipt. It then rewrites both texts through ReplaceMailTemplete. Bank
 * notification fields are gathered along the way and sent only when the bank has a notification
 * host configured. After SendEmail returns, the attachment and header image are disposed and the
 * temporary image file is deleted.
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
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    public class SendEmailService : SendEmailService<SendEmailReq, SendEmailRes>
    {
    }

    public class SendEmailService<T, R> : PayLinkOperationBase<T, R> where T : SendEmailReq, new() where R : SendEmailRes, new()
    {
        protected override void CheckRequiredFields(T requestParameter)
        {
            // Address and subject are the only required fields. Each blank one adds its own code
            // to the errors list, so both can be reported together. The body may be empty.
            if (string.IsNullOrWhiteSpace(requestParameter.EmailAddress))
            {
                errors.Add(MwServerConstants.EmailAddress);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.EmailSubject))
            {
                errors.Add(MwServerConstants.EmailSubject);
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            Attachment embeddedAttachment = null;
            LinkedResource headerImage = null;
            string merchantName = null;
            string merchantRefId = null;
            string terminalNodeId = null;
            string transAmount = null;
            string paymentRefNumber = null;
            string action = null;
            string payLinkUrl = null;
            string payerName = null;
            string merchantMessage = null;
            string headerImagePath = null;
            // The attachment is a Base64 string. An attachment type other than Document or Image
            // decodes the bytes but attaches nothing.
            if (!string.IsNullOrWhiteSpace(requestParameter.EmailAttachment))
            {
                var bytes = Convert.FromBase64String(requestParameter.EmailAttachment);
                var memoryStream = new MemoryStream(bytes);
                if (requestParameter.AttachmentType == AttachmentType.Document)
                {
                    // The disposition file name is the name the recipient sees. The media type
                    // comes straight from the request.
                    embeddedAttachment = new Attachment(memoryStream, requestParameter.EmailAttachmentMediaType);
                    var attachmentDisposition = embeddedAttachment.ContentDisposition;
                    attachmentDisposition.FileName = requestParameter.EmailAttachmentName;
                }
                else if (requestParameter.AttachmentType == AttachmentType.Image)
                {
                    // The image is re-encoded to disk under ~/TempHTML with a GUID file name so
                    // that concurrent requests never share a file. LinkedResource is then built
                    // from that path.
                    headerImagePath = HttpContext.Current.Server.MapPath("~/TempHTML/" + Guid.NewGuid().ToString() + ".png");
                    using (var headerImg = Image.FromStream(memoryStream))
                        headerImg.Save(headerImagePath);
                    headerImage = new LinkedResource(headerImagePath);
                    // The ContentId is set to the attachment name, so an HTML body can reference
                    // the image by that cid.
                    headerImage.ContentId = requestParameter.EmailAttachmentName;
                    headerImage.ContentType.Name = requestParameter.EmailAttachmentName;
                    headerImage.ContentType.MediaType = requestParameter.EmailAttachmentMediaType;
                    headerImage.TransferEncoding = TransferEncoding.Base64;
                }
            }
            var attachments = new List<Attachment>();
            if (embeddedAttachment != null)
            {
                attachments.Add(embeddedAttachment);
            }
            string mailSubject = requestParameter.EmailSubject;
            string mailBody = requestParameter.EmailBody;
            // Defaults to HTML. It becomes false whenever a configured template replaces the
            // request's subject and body, and is later passed to SendEmail as htmlBody.
            var isFormatted = true;
            if (requestParameter.NotificationData != null)
            {
                // These defaults use null-conditional access, so a missing merchant, terminal or
                // notification data leaves the value null instead of throwing.
                merchantName = requestMerchant?.MerchantName;
                merchantRefId = requestMerchant?.MerchantRefId.ToString();
                terminalNodeId = requestTerminal?.NodeId.ToString();
                transAmount = requestParameter?.NotificationData?.TransactionAmount;
                paymentRefNumber = requestParameter?.NotificationData?.PaymentRefNumber;
                if (requestParameter.NotificationData.NotificationType == NotificationType.Request)
                {
                    // A configured subject template replaces both subject and body. If it is
                    // blank, the request's own subject and body are kept and only the placeholder
                    // rewrite below applies.
                    var mailTemplate = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.OrderRequestSubjectEmailTemplate, bankId);
                    if (!string.IsNullOrWhiteSpace(mailTemplate))
                    {
                        mailSubject = mailTemplate;
                        mailBody = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.OrderRequestBodyEmailTemplate, bankId);
                        isFormatted = false;
                    }
                    // The Request branch re-reads merchant and terminal values and adds the
                    // action, pay link, payer name and description, which only this notification
                    // type reports.
                    merchantName = requestMerchant.MerchantName;
                    merchantRefId = requestMerchant.MerchantRefId.ToString();
                    terminalNodeId = requestTerminal.NodeId.ToString();
                    transAmount = requestParameter.NotificationData.TransactionAmount;
                    action = BankNotificationManagementConstants.PaymentLinkRequest;
                    payLinkUrl = requestParameter.NotificationData.PayLink;
                    payerName = requestParameter?.NotificationData?.PayerName;
                    merchantMessage = requestParameter.NotificationData.Description;
                }
                else if (requestParameter.NotificationData.NotificationType == NotificationType.Receipt)
                {
                    FetchCustomerReceiptRes receipt = null;
                    // A receipt is fetched only when a payment subject template exists and
                    // BraroNiaRefNo is above zero. A null or zero reference skips the lookup.
                    var mailTemplate = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.OrderPaymentSubjectEmailTemplate, bankId);
                    if (!string.IsNullOrWhiteSpace(mailTemplate))
                    {
                        mailSubject = mailTemplate;
                        mailBody = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.OrderPaymentBodyEmailTemplate, bankId);
                        isFormatted = false;
                        if (requestParameter.BraroNiaRefNo.GetValueOrDefault() > 0)
                        {
                            var fetchCustomerReceipt = new FetchCustomerReceipt
                            {
                                AllowAnonymous = true,
                                RequestLanguage = RequestLanguage
                            };
                            // FetchCustomerReceipt runs as a nested operation with anonymous
                            // access. The reference number becomes its TransactionId string, for
                            // example 1042 gives "1042".
                            receipt = fetchCustomerReceipt.ExecuteOperation(new FetchCustomerReceiptReq
                            {
                                TransactionId = requestParameter.BraroNiaRefNo.GetValueOrDefault().ToString(),
                                MerchantId = requestParameter.MerchantId,
                                MerchantRefId = requestMerchant.MerchantRefId
                            });
                            // On a successful fetch, the receipt's notification object replaces
                            // the request's data, so templates are filled from stored receipt
                            // values. A non-blank payer name sent by the caller is put back over
                            // the stored one.
                            if (receipt.Success == SuccessEnum.Success && receipt.NotificationObject != null)
                            {
                                var requestPayerName = requestParameter.NotificationData.PayerName;
                                requestParameter.NotificationData = receipt.NotificationObject;
                                if (!string.IsNullOrWhiteSpace(requestPayerName))
                                {
                                    requestParameter.NotificationData.PayerName = requestPayerName;
                                }
                            }
                        }
                    }
                    // Each receipt value wins whenever a receipt object exists, even one that did
                    // not succeed. Without a receipt, the earlier defaults remain.
                    merchantName = receipt?.MerchantName ?? merchantName;
                    merchantRefId = receipt?.MerchantRefId ?? merchantRefId;
                    terminalNodeId = receipt?.TerminalNodeId ?? terminalNodeId;
                    paymentRefNumber = receipt?.ReceiptNo ?? paymentRefNumber;
                    action = BankNotificationManagementConstants.Sale;
                    // With a receipt the amount is TransTotalAmount in its default string form.
                    // Otherwise the requested amount string is kept.
                    transAmount = receipt != null ? receipt.TransTotalAmount.ToString() : transAmount;
                }
                // The fallback payer name "Customer" is set before substitution so templates never
                // render an empty name.
                if (string.IsNullOrWhiteSpace(requestParameter.NotificationData.PayerName))
                    requestParameter.NotificationData.PayerName = "Customer";
                // Subject and body are both rewritten against the same, possibly receipt-replaced,
                // notification data. Without notification data they are sent as supplied.
                mailSubject = mailSubject.ReplaceMailTemplete(requestParameter.NotificationData);
                mailBody = mailBody.ReplaceMailTemplete(requestParameter.NotificationData);
            }

            BankNotificationModel bankNotification = null;
            if (bankId.HasValue)
            {
                var bankConfiguration = CacheManager.Instance.GetBankConfiguration(bankId.GetValueOrDefault());
                // A notification model is built only for a known bank whose cached configuration
                // has HostRefIdForNotification above zero. Otherwise null is passed and SendEmail
                // gets no notification.
                if (bankConfiguration != null && bankConfiguration.HostRefIdForNotification.GetValueOrDefault() > 0)
                {
                    bankNotification = new BankNotificationModel
                    {
                        MerchantId = requestParameter?.MerchantId,
                        TerminalId = requestParameter?.TerminalId,
                        MerchantName = merchantName,
                        MerchantRefId = merchantRefId,
                        TerminalNodeId = terminalNodeId,
                        Action = action,
                        TransactionAmount = transAmount,
                        ExternalReceiptNo = paymentRefNumber,
                        PayLinkUrl = payLinkUrl,
                        PayerName = payerName,
                        MerchantMessage = merchantMessage
                    };
                }
            }

            // The result of SendEmail becomes the response's Success. The document attachment
            // travels in the list, while the header image goes separately as a linked resource.
            responseParameter.Success = SendEmail(requestParameter.EmailAddress, mailSubject, mailBody, sendIfNoAck: true, attachments, bankId: bankId, headerImage: headerImage, htmlBody: isFormatted, bankNotification: bankNotification);
            // Cleanup runs only after SendEmail returns.
            if (embeddedAttachment != null)
                embeddedAttachment.Dispose();
            if (headerImage != null)
            {
                // The LinkedResource built from a path holds the file open, so it is disposed
                // before the temporary PNG is deleted.
                headerImage.Dispose();
                File.Delete(headerImagePath);
            }
        }
    }
}
