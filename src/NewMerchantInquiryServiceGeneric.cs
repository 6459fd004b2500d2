/*
 * Handles a merchant sign-up inquiry. It checks that the email and local transaction time are
 * present. On a background task it builds an HTML mail of the applicant's details with
 * base64-decoded file attachments and sends it to a fixed signup address, then sends a localized
 * thank-you mail to the applicant. ValidateRequest must run before BeforeExecute and Execute,
 * because they read the isRequestValid flag and validationEx it sets. The response is marked
 * successful and logged without waiting for the mails, and failures return an error message that
 * may carry an error ticket prefix.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.MerchantManagement;
using SOLRANEX.Security;
using SOLRANEX.UserManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace SOLRANEX.PayLinkManagement
{

    public class NewMerchantInquiryService<T,R> : CubeOperationBase<T,R> where T : NewMerchantInquiryReq, new() where R : NewMerchantInquiryRes, new()
    {
        /// <summary>
        /// Names of missing fields found by ValidateRequest, joined into one comma-separated error
        /// message.
        /// </summary>
        protected List<string> errors = new List<string>();
        /// <summary>
        /// Id returned by SaveCommunicationLogsAndExceptionLogs; it links exception logs and the
        /// encrypted response to the saved log and stays 0 when none was saved.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Starts false, so Execute rejects the request if ValidateRequest never ran or failed.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// Validation failure, passed on as the inner exception of the InvalidRequest error raised
        /// in Execute.
        /// </summary>
        protected Exception validationEx = null;

        UserProfile currentUserProfile = null;

        /// <summary>
        /// Convert.ToString turns a null value into an empty string, so absent fields show blank in
        /// the mail.
        /// </summary>
        private static string EncodeHtml(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            // A null request still yields a log object, with a null RequestDateTime.
            return new CommunicationLog() { RequestDateTime = request?.DateTimeLocalTrxn };
        }

        /// <summary>
        /// Nothing is thrown to the caller: any failure is logged and stored, then reported by
        /// Execute as an InvalidRequest response.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            try
            {
                // A null request goes straight to the catch, skipping the field checks.
                if (requestParameter == null)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.Email))
                {
                    errors.Add(MwServerConstants.InvalidEmailTo);
                }

                if (string.IsNullOrWhiteSpace(requestParameter.DateTimeLocalTrxn))
                {
                    errors.Add(MwServerConstants.DateTimeLocalTrxn);
                }

                // With both fields missing the builder holds ",A,B", which Trim(',') turns into
                // "A,B" before formatting.
                if (errors.Any())
                {
                    StringBuilder fieldsError = new StringBuilder();
                    foreach (var item in errors)
                    {
                        fieldsError.Append($",{item}");
                    }

                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, fieldsError.ToString().Trim(',')));
                }

                isRequestValid = true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, 0, null);
                validationEx = ex;
                isRequestValid = false;
            }
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            if (isRequestValid)
            {
                FillInternalRequest(requestParameter);
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                // This throw lands in the catch below, which compares the message with
                // InvalidRequest to pick the error text.
                if (!isRequestValid)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest, validationEx);
                }

                // The task is not awaited, so the response is set and logged before the mails go
                // out, and exceptions inside it never reach the catch below.
                Task.Run(() =>
                {
                    StringBuilder bodyContent = new StringBuilder();
               
                    bodyContent.Append($"Email: {EncodeHtml(requestParameter.Email)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"FullName: {EncodeHtml(requestParameter.FullName)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"Country: {EncodeHtml(requestParameter.Country)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"MoileNumber: {EncodeHtml(requestParameter.MobileNumber)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"BussinesName: {EncodeHtml(requestParameter.BusinessName)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"BussinesCategory: {EncodeHtml(requestParameter.BusinessCategory)}");
                    bodyContent.Append($"<br/>");
                    bodyContent.Append($"Website: {EncodeHtml(requestParameter.Website)}");
                    bodyContent.Append($"<br/>");
                    // Address and Note are optional and appear only when non-blank.
                    if (!string.IsNullOrWhiteSpace(requestParameter.Address))
                    {
                        bodyContent.Append($"Address: {EncodeHtml(requestParameter.Address)}");
                        bodyContent.Append($"<br/>");
                    }

                    // Coordinates are numbers placed in a maps link without encoding; with Lat 0
                    // and Long 0 no location line is added.
                    if (requestParameter.Lat > 0 || requestParameter.Long > 0)
                    {
                        bodyContent.AppendFormat("Location <a href='https://www.google.com/maps/?q={0},{1}'>click</a>  (Lat:{0},long:{1})", requestParameter.Lat, requestParameter.Long);
                        bodyContent.Append($"<br/>");
                    }

                    if (!string.IsNullOrWhiteSpace(requestParameter.Note))
                    {
                        bodyContent.Append($"Notes: {EncodeHtml(requestParameter.Note)}");
                        bodyContent.Append($"<br/>");
                    }

                    List<Attachment> atts = new List<Attachment>();
                    if (requestParameter.MerchantFiles != null && requestParameter.MerchantFiles.Any())
                    {
                        foreach (var item in requestParameter.MerchantFiles)
                        {
                            // Entries without content or name are skipped. Invalid base64 makes
                            // FromBase64String throw, which is logged, and only that file is
                            // dropped.
                            if (!string.IsNullOrWhiteSpace(item.FileContent) && !string.IsNullOrWhiteSpace(item.FileName))
                            {
                                try
                                {
                                    atts.Add(new Attachment(new System.IO.MemoryStream(Convert.FromBase64String(item.FileContent)), item.FileName));
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogException(ex, 0, null);
                                }
                            }
                        }
                    }

                    var subject = GetNotificationMessage("NewMerchantMailSubject", RequestLanguage);
                    // The response is not touched here: it may be serialised before or after this runs.
                    SendEmail(MwServerConstants.BraroNiaSignupMail, subject, bodyContent.ToString(), true, atts);

                    // The thank-you mail goes to the applicant's own address with a localized
                    // subject and body.
                    var bodyThank = GetNotificationMessage("NewMerchantThankMailBody", RequestLanguage);
                    var subjectThank = GetNotificationMessage("NewMerchantThankMailSubject", RequestLanguage);
                    SendEmailAsync(requestParameter.Email, subjectThank, bodyThank, true);

                });

                // Success only reflects that the mail task was started, not that the mails were
                // sent.
                responseParameter.Success = true;

                InternalResponse = Newtonsoft.Json.JsonConvert.SerializeObject(responseParameter);
                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);

            }

            catch (Exception ex)
            {
                responseParameter.Success = false;
                // Only an exception whose message equals InvalidRequest maps to the InvalidRequest
                // text; everything else becomes OperationFailure.
                var msg = GetErrorMessage(ex.Message.Equals(MwServerConstants.InvalidRequest) ? ErrorMessagesEnum.InvalidRequest : ErrorMessagesEnum.OperationFailure);
                responseParameter.Message = msg;
                InternalResponse = Newtonsoft.Json.JsonConvert.SerializeObject(responseParameter);

                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);

                // A ticket above 0 means the exception was recorded and can be quoted to the
                // caller.
                long errorTicket = LogManager.LogException(ex, currCommunicationLog);

                if (errorTicket > 0)
                {
                    // The ticket, formatted by ErrorTicketFormat, is put before the message and
                    // separated from it by a colon.
                    msg = $"{string.Format(MwServerConstants.ErrorTicketFormat, errorTicket)}:{msg}";
                    responseParameter.Message = msg;

                    if (currCommunicationLog > 0)
                    {
                        // The ticket-bearing response is encrypted and attached to the saved log
                        // only when a log id exists.
                        string responseMessage = SOLRANEX.Security.RC5DataEncryption.EncryptData(Newtonsoft.Json.JsonConvert.SerializeObject(responseParameter));
                        LogManager.LogCommunicationMessageAsync(null, responseMessage, trxnRefNumber: currCommunicationLog);
                    }

                }
            }
        }
    }
}
