/*
 * Runs one request through a fixed pipeline and records it. ExecuteOperation picks the language
 * from the Accept-Language header and rejects a null request. It then calls ValidateRequest,
 * BeforeExecute and Execute in that order, and FillErrorResponse turns any exception from them
 * into an error response. AfterExecute runs whatever happened, in its own try, and by default
 * writes one CommunicationLog row plus the exceptions gathered in ListExceptionDetails. The log
 * id, texts and exceptions live on the instance, so a second run on the same instance updates the
 * same log row instead of inserting one.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Web;

namespace Framework.Core
{
    /// <summary>
    /// One operation: ExecuteOperation creates the response, then runs ValidateRequest, BeforeExecute,
    /// Execute and AfterExecute. A failure becomes Success = false and a Message on the response, and
    /// the communication log and exception logs are saved.
    /// </summary>
    public abstract class CubeOperationBase<T, R> where T : class where R : class, new()
    {
        /// <summary>
        /// How many entries of ListExceptionDetails have already been written, so that each save
        /// logs only the entries after them. Example: with 2 saved and one more added, the next
        /// save skips 2, logs 1 and sets this to 3.
        /// </summary>
        private int savedExceptions;

        public virtual bool AllowAnonymous { get; set; }

        /// <summary>
        /// Stays at its default value unless the Accept-Language header starts with "ar"; the
        /// parameterless GetErrorMessage uses it to pick a language.
        /// </summary>
        public CUBELang RequestLanguage { get; set; }

        /// <summary>
        /// Texts stored in the communication log; SaveCommunicationLogsAndExceptionLogs uses each
        /// one only when the log object's own field is null. This class never calls
        /// FillInternalRequest itself, so InternalRequest stays null unless an operation does.
        /// </summary>
        public string InternalRequest { get; set; }
        public string InternalResponse { get; set; }
        public string ExternalRequest { get; set; }
        public string ExternalResponse { get; set; }

        /// <summary>
        /// Holds 0 until the first save inserts the log row, and the row's Id afterwards, so later
        /// saves update that row and later exceptions are logged against it. Exceptions logged
        /// before the first save get 0.
        /// </summary>
        public long CurrCommunicationLog { get; set; }

        /// <summary>The ID of the transaction this call stored; its communication log row links to it.</summary>
        public long TransactionLogId { get; set; }

        /// <summary>
        /// Exceptions kept for the next save instead of being logged at once: SOLRANEX exceptions
        /// from FillErrorResponse and mail failures from SendEmail.
        /// </summary>
        public List<ExceptionDetails> ListExceptionDetails { get; } = new List<ExceptionDetails>();

        /// <summary>This middleware's channel at the wallet system (PWMS) and the key its requests are signed with.</summary>
        protected int CubePwmsChannelId
        {
            // Read from appSettings on every access; Convert.ToInt32 gives 0 for a missing key and
            // throws FormatException for a non-numeric value.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["CubePwmsChannelId"]); }
        }

        protected string CubePwmsSecretKey
        {
            get { return ConfigurationManager.AppSettings["CubePwmsSecretKey"]; }
        }

        public R ExecuteOperation(T requestParameter)
        {
            // A fresh response for each call; failures are reported inside it rather than thrown
            // to the caller.
            R responseParameter = new R();
            ExecuteOperation(requestParameter, responseParameter);
            return responseParameter;
        }

        /// <summary>Runs the operation into a response the caller gives.</summary>
        public void ExecuteOperation(T requestParameter, R responseParameter)
        {
            try
            {
                // HttpContext.Current is null outside a web request, so no header is read there.
                // Example: "ar-EG,en;q=0.8" starts with "ar" and selects Arabic, while "en-US"
                // leaves the default.
                var language = HttpContext.Current?.Request.Headers[MwServerConstants.AcceptLanguageHeader];
                if (!string.IsNullOrWhiteSpace(language) && language.StartsWith(CUBELang.ar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    RequestLanguage = CUBELang.ar;
                }
                // Checked before the hooks so none of them sees null. The exception goes to
                // FillErrorResponse like any other, and AfterExecute still receives the null
                // request.
                if (requestParameter == null)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
                // The order is fixed: an exception in one step skips every step after it.
                ValidateRequest(requestParameter);
                BeforeExecute(requestParameter, responseParameter);
                Execute(requestParameter, responseParameter);
            }
            catch (Exception ex)
            {
                FillErrorResponse(responseParameter, ex);
            }
            // AfterExecute runs after success and failure alike. Its own try keeps a logging
            // failure from changing the response, and that failure is only logged.
            try
            {
                AfterExecute(requestParameter, responseParameter);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, CurrCommunicationLog);
            }
        }

        protected virtual void ValidateRequest(T requestParameter)
        {
        }

        protected virtual void BeforeExecute(T requestParameter, R responseParameter)
        {
        }

        protected abstract void Execute(T requestParameter, R responseParameter);

        protected virtual void AfterExecute(T requestParameter, R responseParameter)
        {
            // On failure FillErrorResponse has already set InternalResponse, so only a successful
            // response is serialized here.
            if (InternalResponse == null)
            {
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
            }
            long generatedLogId;
            SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out generatedLogId);
        }

        public virtual CommunicationLog FillCommunicationLogObj(T request)
        {
            // Subclasses can override this to fill MerchantRefId, TerminalNodeId or the texts. A
            // TransactionLogId of 0 or less is stored as null, so the row links to no transaction.
            return new CommunicationLog() { RequestDateTime = DateTime.Now.ToString(), TransactionLogId = TransactionLogId > 0 ? TransactionLogId : (long?)null };
        }

        protected void FillInternalRequest(T requestParameter)
        {
            InternalRequest = GetRequestForLog(requestParameter);
        }

        /// <summary>The request as it is logged; services that take card data mask it here.</summary>
        protected virtual string GetRequestForLog(T requestParameter)
        {
            return JsonConvert.SerializeObject(requestParameter);
        }

        /// <summary>
        /// Writes the communication log of this call (the first call inserts it, later ones update
        /// it) and the exceptions kept in ListExceptionDetails since the last save.
        /// </summary>
        protected void SaveCommunicationLogsAndExceptionLogs(CommunicationLog log, out long generatedLogId)
        {
            // Fields the caller set on the log win, and the instance texts only fill the gaps.
            // ServiceName defaults to the concrete operation's type name, e.g. "R2PService".
            log.ServiceName = log.ServiceName ?? GetType().Name;
            log.InternalRequest = log.InternalRequest ?? InternalRequest;
            log.InternalResponse = log.InternalResponse ?? InternalResponse;
            log.ExternalRequest = log.ExternalRequest ?? ExternalRequest;
            log.ExternalResponse = log.ExternalResponse ?? ExternalResponse;
            log.ResponseDateTime = DateTime.Now.ToString();
            // The property names of this anonymous object are the SQL parameter names, so renaming
            // one breaks the matching @ placeholder.
            var values = new { id = CurrCommunicationLog, log.ServiceName, log.RequestDateTime, log.ResponseDateTime, log.MerchantRefId, log.TerminalNodeId,
                log.InternalRequest, log.InternalResponse, log.ExternalRequest, log.ExternalResponse, log.TransactionLogId };
            // An update leaves ServiceName and RequestDateTime as they were first inserted.
            if (CurrCommunicationLog > 0)
            {
                DataAccess.Execute("update \"CommunicationLog\" set \"ResponseDateTime\" = @ResponseDateTime, \"MerchantRefId\" = @MerchantRefId,"
                    + " \"TerminalNodeId\" = @TerminalNodeId, \"InternalRequest\" = @InternalRequest, \"InternalResponse\" = @InternalResponse,"
                    + " \"ExternalRequest\" = @ExternalRequest, \"ExternalResponse\" = @ExternalResponse, \"TransactionLogId\" = @TransactionLogId where \"Id\" = @id", values);
            }
            else
            {
                // The insert's returning clause yields the new Id, which becomes
                // CurrCommunicationLog for later saves.
                CurrCommunicationLog = Convert.ToInt64(DataAccess.Scalar("insert into \"CommunicationLog\" (\"ServiceName\", \"RequestDateTime\","
                    + " \"ResponseDateTime\", \"MerchantRefId\", \"TerminalNodeId\", \"InternalRequest\", \"InternalResponse\", \"ExternalRequest\","
                    + " \"ExternalResponse\", \"TransactionLogId\") values (@ServiceName, @RequestDateTime, @ResponseDateTime, @MerchantRefId, @TerminalNodeId,"
                    + " @InternalRequest, @InternalResponse, @ExternalRequest, @ExternalResponse, @TransactionLogId) returning \"Id\"", values));
            }
            // Pending exceptions are written after the row exists, so they carry its id.
            foreach (var details in ListExceptionDetails.Skip(savedExceptions))
            {
                LogManager.LogException(details.Exception, CurrCommunicationLog, details.Note);
            }
            savedExceptions = ListExceptionDetails.Count;
            generatedLogId = CurrCommunicationLog;
        }

        public string GetErrorMessage(ErrorMessagesEnum errorMessage)
        {
            return GetErrorMessage(errorMessage, RequestLanguage);
        }

        public string GetErrorMessage(ErrorMessagesEnum errorMessage, CUBELang language)
        {
            // Looked up by the enum member's name; a missing entry returns that name itself, e.g.
            // "InternalServerError".
            var text = CacheManager.Instance.ErrorMessageList.FirstOrDefault(m => m.Name == errorMessage.ToString());
            if (text == null)
            {
                return errorMessage.ToString();
            }
            // Arabic is used only when it was asked for and MessageAr is not blank. Otherwise
            // MessageEn is returned, even for an Arabic request.
            return language == CUBELang.ar && !string.IsNullOrWhiteSpace(text.MessageAr) ? text.MessageAr : text.MessageEn;
        }

        public string GetNotificationMessage(NotificationMessagesEnum key, CUBELang language)
        {
            return GetNotificationMessage(key.ToString(), language);
        }

        /// <summary>A text sent to users (SMS, e-mail, push), by key, in the given language.</summary>
        public string GetNotificationMessage(string key, CUBELang language)
        {
            // Same lookup and language rule as GetErrorMessage, keyed by the string; an unknown
            // key comes back as the text itself.
            var text = CacheManager.Instance.NotificationMessageList.FirstOrDefault(m => m.Name == key);
            if (text == null)
            {
                return key;
            }
            return language == CUBELang.ar && !string.IsNullOrWhiteSpace(text.MessageAr) ? text.MessageAr : text.MessageEn;
        }

        /// <summary>Sends a mail through the SMTP server of Web.config's mailSettings; false when it could not be sent.</summary>
        public bool SendEmail(string to, string subject, string body, bool isHtml, List<Attachment> attachments)
        {
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient())
                {
                    // To.Add throws on a null, empty or malformed address, and the catch turns
                    // that into false.
                    message.To.Add(to);
                    message.Subject = subject;
                    message.Body = body;
                    message.IsBodyHtml = isHtml;
                    // Disposing the message at the end of the using also disposes these
                    // attachments.
                    attachments?.ForEach(message.Attachments.Add);
                    client.Send(message);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Not logged here: the exception waits in ListExceptionDetails for the next save,
                // unless SendEmailAsync logs it first.
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                return false;
            }
        }

        /// <summary>Whether the host serves this bank's e-commerce (or POS) channel and, when asked, the merchant's CyberSource account.</summary>
        public bool ValidateHostWithBankConfg(int hostRefId, bool isEcommerce, BankConfiguration bankConfiguration, Merchant merchant, bool isCyberSource)
        {
            // merchant is read only when isCyberSource is true, so it may be null otherwise. An
            // unknown hostRefId or a null bankConfiguration gives false.
            return MWServer.Instance.HostsFactory.GetHost(hostRefId) != null && bankConfiguration != null
                && (isEcommerce ? bankConfiguration.IsEcommerce : bankConfiguration.IsPos) && (!isCyberSource || merchant.IsCyberSource);
        }

        /// <summary>Sends a mail in the background; a failure is logged against this call.</summary>
        public void SendEmailAsync(string to, string subject, string body, bool isHtml)
        {
            // Not awaited: the method returns before the mail is sent, and the outcome reaches
            // nothing but the log.
            System.Threading.Tasks.Task.Run(() =>
            {
                if (!SendEmail(to, subject, body, isHtml, null))
                {
                    // The failed SendEmail has just added its exception, so the last entry is
                    // logged at once against the current log id.
                    LogManager.LogException(ListExceptionDetails.Last().Exception, CurrCommunicationLog);
                }
            });
        }

        /// <summary>
        /// The caller sees the message of a SOLRANEX exception as it is; any other failure is logged
        /// and shown as an internal error with its error ticket.
        /// </summary>
        protected virtual void FillErrorResponse(R responseParameter, Exception ex)
        {
            string message;
            // A SOLRANEXException's text is shown to the caller and kept for the next save. Any
            // other exception is logged now and hidden behind its ticket.
            if (ex is SOLRANEXException)
            {
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                message = ex.Message;
            }
            else
            {
                // On a first run this happens before AfterExecute inserts the log row, so
                // CurrCommunicationLog is still 0 here.
                long errorTicket = LogManager.LogException(ex, CurrCommunicationLog);
                // The message is the ticket formatted by ErrorTicketFormat, a colon, then the
                // localized InternalServerError text.
                message = string.Format(MwServerConstants.ErrorTicketFormat, errorTicket) + ":" + GetErrorMessage(ErrorMessagesEnum.InternalServerError);
            }
            // PayLinkResponseBase is checked first. A response of neither type gets no message,
            // only its serialized form.
            if (responseParameter is PayLinkResponseBase response)
            {
                response.Success = false;
                response.Message = message;
            }
            else if (responseParameter is Common.Message.ResponseBase internalResponse)
            {
                internalResponse.Errors.Add(message);
            }
            // Serialized here so that AfterExecute keeps this error response instead of
            // serializing it again.
            InternalResponse = JsonConvert.SerializeObject(responseParameter);
        }
    }
}
