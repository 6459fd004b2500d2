/*
 * Checks an invoice payment, forwards it to the invoice cloud and maps the reply into the
 * response. For cash payments it also records a local transaction and queues an SMS receipt. The
 * request becomes a NotifyInvoiceExReq and is sent through InvoiceCloudCommunicator as PayInvoice.
 * Both directions are kept as JSON in ExternalRequest and ExternalResponse, and a failed reply
 * throws with its error ticket left on the response. Notify is not called inline; Hangfire runs it
 * later as a background job, after the cash transaction has been stored and the receipt link has
 * been appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.BankNotificationManagement;
using Common.Message.CubeMessages.PayLink;
using Common.Message.IntegrationMessages.Invoice;
using Framework.Core;
using Framework.Manager;
using Hangfire;
using Newtonsoft.Json;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Utilities;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// T and R must be PayInvoiceReq and PayInvoiceRes, or subclasses of them, with parameterless
    /// constructors.
    /// </summary>
    public class PayInvoiceService<T, R> : PayLinkOperationBase<T, R>
        where T : PayInvoiceReq, new()
        where R : PayInvoiceRes, new()
    {
        protected override void CallINVCHost(T requestParameter, R responseParameter)
        {
            #region Pre-Validation
            if (!SysConfigurationManager.GetConfParamBool(ConfParameterConstants.ServicePaymentsEnabled))
            {
                throw new SOLRANEXSystemException(MwServerConstants.ServicePaymentsNotEnabled);
            }

            if (!requestMerchant.IsInvoiceCloud)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotInvoice);
            }

            // Zero and negative amounts are rejected before anything is sent to the invoice cloud.
            if (requestParameter.Amount <= 0)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidRequest);
            }
            #endregion

            // PaymentReference travels as ReceiptNo and PaymentTxnId as TransactionRefNo.
            NotifyInvoiceExReq invReq = new NotifyInvoiceExReq
            {
                MerchantId = requestParameter.MerchantId,
                TerminalId = requestParameter.TerminalId,

                Amount = requestParameter.Amount,
                PaymentMethod = requestParameter.PaymentMethod,
                InvoiceNumber = requestParameter.InvoiceNo,

                CheqNum = requestParameter.CheqNum,
                ReceiptNo = requestParameter.PaymentReference,
                TransactionRefNo = requestParameter.PaymentTxnId
            };

            // Services stays unset when the request list is null or empty; a service with null
            // Fields is sent with Fileds null.
            if (requestParameter.Services != null && requestParameter.Services.Any())
            {
                invReq.Services = requestParameter.Services.ConvertAll(s => new ServiceExData
                {
                    Id = s.Id,
                    Amount = s.Amount,
                    Fileds = s.Fields == null ? null : s.Fields.ConvertAll(f => new FieldExData
                    {
                        Id = f.Id,
                        Value = f.Value,
                        FieldName = f.Name
                    })
                });
            }

            // Serialized before sending, so the payload is recorded even if SendRequest throws.
            ExternalRequest = JsonConvert.SerializeObject(invReq);

            NotifyInvoiceExRes invRes = InvoiceCloudCommunicator.Instance.SendRequest<NotifyInvoiceExRes>(invReq, InvoiceCloudCommunicatorServices.PayInvoice, RequestLanguage);

            ExternalResponse = JsonConvert.SerializeObject(invRes);

            #region Validation
            if (!invRes.Success)
            {
                // The ticket is set before the throw so the caller's response still carries it.
                responseParameter.InvErrorTicket = invRes.ErrorTicket;
                throw new SOLRANEXBusinessException(invRes.Message);
            }
            #endregion

            #region Set Response
            responseParameter.DisplayData = invRes.DisplayInfo;
            responseParameter.InvoiceAmount = invRes.InvoiceAmount;
            responseParameter.InvoiceFees = invRes.InvoiceFees;
            responseParameter.InvoiceTotalAmount = invRes.InvoiceTotalAmount;
            responseParameter.ReferenceNumber = invRes.ReferenceNumber;
            responseParameter.InvoiceNumber=invRes.InvoiceNumber;
            #endregion

            // Only cash payments are stored locally and may trigger an SMS; other methods finish
            // once the response is filled.
            if (requestParameter.PaymentMethod == InvoicePaymentMethod.Cash)
            {
                #region Store Transaction

                // The decimal fraction comes from the default currency of the merchant's bank, so
                // the merchant must have a BankId or .Value throws.
                int fraction = CurrencyManagement.GetDecimalFraction(Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency(requestMerchant.BankId.Value).ParamValue));
                // One id ties the stored transaction to the receipt link built below.
                var messageId = Guid.NewGuid().ToString("N");
                // The request amount is converted using that fraction and cast to int before it is
                // stored.
                var amount = (int)AmountConverter.ConvertToPiaster(requestParameter.Amount, fraction);
                // TransactionLogId keeps what StoreCashTransaction returns; the invoice number
                // comes from the host reply, not from the request.
                TransactionLogId = StoreCashTransaction(amount, requestMerchant, requestTerminal, messageId, requestParameter.MobileNo, invRes.ExtraInformation, invRes.InvoiceNumber
                    , transactionType: TransactionTypeLookup.CashPayment);

                #endregion

                #region Notify
                // The SMS needs both receipt text from the host and a mobile number on the
                // request; without either, the payment still succeeds and no message is sent.
                if (!string.IsNullOrWhiteSpace(invRes.SMSReceipt) && !string.IsNullOrWhiteSpace(requestParameter.MobileNo))
                {
                    string serverUrl = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BraroNiaRoot);
                    string receiptUrl = string.Format(MwServerConstants.ReceiptLongURLFormat, serverUrl, messageId);
                    // When the shortener returns nothing usable, the long receipt URL is appended
                    // instead, so one link always follows a comma.
                    string shortUrl = UrlShortenerManager.GetShortUrl(receiptUrl);
                    if (!string.IsNullOrWhiteSpace(shortUrl))
                    {
                        string shortReceiptUrl = string.Format(MwServerConstants.ReceiptShortURLFormat, serverUrl, shortUrl);
                        invRes.SMSReceipt += string.Concat(",", shortReceiptUrl);
                    }
                    else
                    {
                        invRes.SMSReceipt += string.Concat(",", receiptUrl);
                    }

                    // Hangfire captures the arguments at enqueue time, so the job sends the
                    // receipt text with the link already appended, and an SMS failure there does
                    // not fail this payment.
                    BackgroundJob.Enqueue(() => Notify(requestParameter, requestMerchant, requestTerminal, invRes, CurrCommunicationLog, bankId));
                }
                #endregion
            }

            responseParameter.Success = true;
        }

        /// <summary>
        /// Sends the SMS receipt from the background job. A bank notification model is attached
        /// only when bankId has a value and the bank's configuration has a HostRefIdForNotification
        /// above zero; otherwise null is passed.
        /// </summary>
        public void Notify(T requestParameter, Merchant requestMerchant, Terminal requestTerminal, NotifyInvoiceExRes invRes, long currCommunicationLog, long? bankId)
        {
            BankNotificationModel bankNotificationModel = null;

            if (bankId.HasValue)
            {
                var bankConfig = CacheManager.Instance.GetBankConfiguration(bankId.Value);
                if (bankConfig != null &&
                    bankConfig.HostRefIdForNotification.GetValueOrDefault() > 0)
                {
                    bankNotificationModel = new BankNotificationModel
                    {
                        Action = BankNotificationManagementConstants.Sale,
                        MerchantId = requestParameter?.MerchantId,
                        TerminalId = requestParameter?.TerminalId,
                        MerchantName = requestMerchant?.MerchantName,
                        TransactionAmount = requestParameter?.Amount.ToString(),
                        HostRefId = requestParameter?.InvoiceNo,
                        MerchantRefId = requestMerchant?.MerchantRefId.ToString(),
                        TerminalNodeId = requestTerminal?.NodeId.ToString()
                    };
                }
            }

            // SendSms is called whether or not a notification model was built.
            SendSms(requestParameter.MobileNo, invRes.SMSReceipt, invRes.SMSReceipt, currCommunicationLog, bankId, bankNotificationModel);
        }
    }
}
