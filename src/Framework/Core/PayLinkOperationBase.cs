using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.BankNotificationManagement;
using Common.Message.CubeMessages.PayLink;
using Common.Message.Framework.core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.Adapters;
using SOLRANEX.DBHelper;
using SOLRANEX.HostsCommunicatorEngine;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;

namespace Framework.Core
{
    /// <summary>
    /// A PayLink service. BeforeExecute logs the request, authenticates the caller (unless AllowAnonymous), checks
    /// the replay for the terminal it acts for and loads the merchant, terminal and merchant channel; Execute checks
    /// the required fields and the request, then does the work in ExecuteInternal, or in CallINVCHost
    /// for a service of the invoice cloud (one with an INVC body only, or an invoice-cloud merchant).
    /// </summary>
    public abstract class PayLinkOperationBase<T, R> : CubeOperationBase<T, R>
        where T : PayLinkRequestBase, new()
        where R : PayLinkResponseBase, new()
    {
        protected List<string> errors = new List<string>();
        protected Merchant requestMerchant;
        protected Terminal requestTerminal;
        protected FetchMerchantChannelRes merchantChannel;
        protected int? bankId;
        protected Exception validationEx;
        protected SystemMode systemMode;

        public AuthType RequestAuthType { get; private set; }

        public UserProfile RequestUser { get; private set; }

        /// <summary>The wallet system's id of the transaction this call made.</summary>
        public long PWMSTxnId { get; set; }

        /// <summary>Whether the work may go to the UPG host, for a merchant served by UPG.</summary>
        public virtual bool AllowCallUPG
        {
            get { return false; }
        }

        /// <summary>Before CallPWMSHost: the merchant must have a Meeza Digital wallet (a MoMo Pay merchant goes to MTN MoMo instead).</summary>
        protected virtual bool ValidatePWMS
        {
            get { return false; }
        }

        /// <summary>Before CallPWMSHost: the terminal must be a digital-QR terminal.</summary>
        protected virtual bool CheckDigitalQrTerminal { get; set; }

        /// <summary>The message type and format of the host this call reached.</summary>
        public int MessageTypeId { get; set; }
        public int MessageFormatId { get; set; }

        protected virtual bool LogRequest
        {
            get { return true; }
        }

        protected virtual bool CheckSystemMode
        {
            get { return false; }
        }

        /// <summary>True for a service that gives money back (a refund).</summary>
        protected virtual bool IsRefund
        {
            get { return false; }
        }

        /// <summary>True for a service that only the merchant's website may call: a signed request, no Authorization header.</summary>
        public virtual bool OnlyFromClientId
        {
            get { return false; }
        }

        protected MWServer Server
        {
            get { return MWServer.Instance; }
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            if (LogRequest)
            {
                FillInternalRequest(requestParameter);
            }
            if (!AllowAnonymous)
            {
                CheckRequestAuth(requestParameter);
            }
            ValidateRequestReplay(requestParameter.TerminalId, requestParameter.DateTimeLocalTrxn, CurrCommunicationLog);
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantId) || !string.IsNullOrWhiteSpace(requestParameter.TerminalId))
            {
                ValidateTerminalWithMerchant(requestParameter, out bankId);
            }
            if (CheckSystemMode)
            {
                GetSystemMode();
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            CheckRequiredFields(requestParameter);
            if (errors.Any())
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, string.Join(",", errors)));
            }
            ValidateRequestParam(requestParameter);
            if (AllowCallUPG && requestMerchant?.IsUPG == true && Overrides(nameof(CallUPGHost)))
            {
                CallUPGHost(requestParameter, responseParameter);
            }
            else if (Overrides(nameof(CallPWMSHost)))
            {
                if (((ValidatePWMS && !(merchantChannel.IsTahweel && merchantChannel.WalletAccountId.HasValue)) || (CheckDigitalQrTerminal && !requestTerminal.IsDigitalQR))
                    && !(requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId.HasValue))
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotWallet);
                }
                CallPWMSHost(requestParameter, responseParameter);
            }
            else if (Overrides(nameof(CallINVCHost)) && (!Overrides(nameof(ExecuteInternal)) || requestMerchant?.IsInvoiceCloud == true))
            {
                CallINVCHost(requestParameter, responseParameter);
            }
            else
            {
                ExecuteInternal(requestParameter, responseParameter);
            }
        }

        private bool Overrides(string methodName)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            return method.DeclaringType != method.GetBaseDefinition().DeclaringType;
        }

        protected virtual void CheckRequiredFields(T requestParameter)
        {
        }

        protected virtual void ValidateRequestParam(T requestParameter)
        {
        }

        protected virtual void ExecuteInternal(T requestParameter, R responseParameter)
        {
        }

        /// <summary>The work of a service done at the invoice cloud.</summary>
        protected virtual void CallINVCHost(T requestParameter, R responseParameter)
        {
        }

        /// <summary>
        /// Stores an approved cash transaction of the merchant's terminal and returns its ID. The amount
        /// is in minor units; a currency of 0 stands for the bank's default currency.
        /// </summary>
        protected long StoreCashTransaction(decimal amount, Merchant merchant, Terminal terminal, string messageId, string mobileNo, string extraInformation = null,
            string invoiceNumber = null, string billerId = null, string orderId = null, string email = null, string externalReceiptNo = null,
            TransactionTypeLookup transactionType = default(TransactionTypeLookup), string merchantReference = null, int currencyId = 0)
        {
            if (currencyId <= 0)
            {
                currencyId = Convert.ToInt32(SysConfigurationManager.GetDefaultCurrency(merchant.BankId.GetValueOrDefault()).ParamValue);
            }
            return TransactionDBHelper.SaveTransaction(new Common.DbPropertyLayer.Transaction
            {
                MessageId = messageId,
                MerchantRefId = merchant.MerchantRefId,
                TerminalNodeId = terminal.NodeId,
                TxnTypeId = (int)transactionType,
                TransactionMethodId = (int)TransactionChannel.Cash,
                Amount = amount,
                CurrencyId = currencyId,
                ResponseCode = (int)ResponseCode.SUCCESSFUL_TRANSACTION,
                Mobile = mobileNo,
                Email = email,
                ExtraInformation = extraInformation,
                InvoiceNumber = invoiceNumber,
                BillerId = billerId,
                OrderId = orderId,
                ExternalReceiptNo = externalReceiptNo,
                MerchantReference = merchantReference,
                Date = DateTime.Now
            });
        }

        /// <summary>
        /// Sends the text through the SMS gateway and logs logText against the communication log; with a
        /// bank notification, the bank's notification host is told too. False when the SMS was not sent.
        /// </summary>
        protected bool SendSms(string mobile, string text, string logText, long communicationLogId, long? smsBankId, BankNotificationModel bankNotification)
        {
            bool sent;
            try
            {
                sent = SmsCommunicator.Instance.Send(mobile, text);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, communicationLogId);
                sent = false;
            }
            LogManager.LogCommunicationMessageAsync(logText, sent.ToString(), methodName: nameof(SendSms), communicationLogId: communicationLogId);
            if (bankNotification != null && smsBankId.HasValue)
            {
                var hostRefId = CacheManager.Instance.GetBankConfiguration(smsBankId.Value)?.HostRefIdForNotification;
                if (hostRefId.HasValue)
                {
                    Server.HostsFactory.GetHost(hostRefId.Value)?.SendNotification(bankNotification);
                }
            }
            return sent;
        }

        /// <summary>The work of a service done at the wallet system (PWMS).</summary>
        protected virtual void CallPWMSHost(T requestParameter, R responseParameter)
        {
        }

        /// <summary>With CheckDigitalQrTerminal, the caller's terminal must be a digital-QR terminal.</summary>
        protected void CheckDigitalQRTerminal()
        {
            if (CheckDigitalQrTerminal && !requestTerminal.IsDigitalQR)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotWallet);
            }
        }

        /// <summary>The time now where the merchant's bank is; the banks run on the server's clock.</summary>
        protected DateTime GetDateTimeZone(int? merchantBankId)
        {
            return DateTime.Now;
        }

        /// <summary>The work of a service done at the UPG host.</summary>
        protected virtual void CallUPGHost(T requestParameter, R responseParameter)
        {
        }

        /// <summary>Gives a host's message adapter the host and the caller's merchant, terminal and channel.</summary>
        protected void FillAdapterData(T requestParameter, MessagesAdapter adapter, HostsCommunicator host)
        {
            adapter.CommunicationLogId = CurrCommunicationLog;
            adapter.Host = host;
            adapter.TransactionMerchant = requestMerchant;
            adapter.TransactionTerminal = requestTerminal;
            adapter.MerchantChannel = merchantChannel;
        }
        protected override void AfterExecute(T requestParameter, R responseParameter)
        {
            InternalResponse = GetResponseForLog(responseParameter);
            base.AfterExecute(requestParameter, responseParameter);
        }

        protected virtual string GetResponseForLog(R responseParameter)
        {
            return JsonConvert.SerializeObject(responseParameter);
        }

        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            var log = base.FillCommunicationLogObj(request);
            log.MerchantRefId = requestMerchant?.MerchantRefId;
            log.TerminalNodeId = requestTerminal?.NodeId;
            return log;
        }

        /// <summary>
        /// DateTimeLocalTrxn (yyyyMMddHHmmss) must lie within RequestReplayTimeLimit minutes of now,
        /// and a terminal may send each DateTimeLocalTrxn only once.
        /// </summary>
        protected void ValidateRequestReplay(string terminalId, string dateTimeLocalTrxn, long communicationLogId)
        {
            DateTime requestTime;
            if (string.IsNullOrWhiteSpace(dateTimeLocalTrxn))
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, MwServerConstants.DateTimeLocalTrxn));
            }
            int limit;
            if (!int.TryParse(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.RequestReplayTimeLimit), out limit))
            {
                limit = 10;
            }
            if (!DateTime.TryParseExact(dateTimeLocalTrxn, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out requestTime)
                || Math.Abs((DateTime.Now - requestTime).TotalMinutes) > limit)
            {
                throw new SOLRANEXSystemException(MwServerConstants.RequestReplayed);
            }
            if (!string.IsNullOrWhiteSpace(terminalId) && DataAccess.Execute(
                "insert into \"RequestReplay\" (\"TerminalId\", \"DateTimeLocalTrxn\") values (@terminalId, @dateTimeLocalTrxn) on conflict do nothing",
                new { terminalId, dateTimeLocalTrxn }) == 0)
            {
                throw new SOLRANEXSystemException(MwServerConstants.RequestReplayed);
            }
        }

        /// <summary>
        /// Bearer: the AuthToken given by LoginService, while it is valid. Basic: user and password,
        /// checked by the membership provider. No Authorization header: the request is signed with the
        /// merchant's secure key (ApiKey). A Bearer or Basic user acts for its own merchant and terminal.
        /// </summary>
        protected void CheckRequestAuth(T requestParameter)
        {
            string authorization = HttpContext.Current?.Request.Headers["Authorization"];
            if (string.IsNullOrWhiteSpace(authorization))
            {
                CheckApiKey(requestParameter);
                return;
            }
            if (OnlyFromClientId)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }
            string[] parts = authorization.Trim().Split(new[] { ' ' }, 2);
            string scheme = parts[0];
            string credentials = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            if (scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                RequestAuthType = AuthType.LoginIntegrationSystem;
                RequestUser = UserProfileDBHelper.GetUserProfileByAuthToken(credentials);
                if (RequestUser == null)
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.invalidLoginSession));
                }
            }
            else if (scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                RequestAuthType = AuthType.BasicAuth;
                string userAndPassword;
                try
                {
                    userAndPassword = Encoding.UTF8.GetString(Convert.FromBase64String(credentials));
                }
                catch (FormatException)
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.LoginFailed));
                }
                int colon = userAndPassword.IndexOf(':');
                if (colon < 0 || !Membership.ValidateUser(userAndPassword.Substring(0, colon), userAndPassword.Substring(colon + 1)))
                {
                    throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.LoginFailed));
                }
                RequestUser = UserProfileDBHelper.GetUserProfileByUserName(userAndPassword.Substring(0, colon));
            }
            else
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }
            FillUserMerchantAndTerminal(requestParameter);
        }

        private void FillUserMerchantAndTerminal(T requestParameter)
        {
            if (RequestUser.MerchantRefId == null)
            {
                return;
            }
            var merchant = MerchantDBHelper.GetMerchant(RequestUser.MerchantRefId.Value);
            if (merchant == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotExistsError);
            }
            if (string.IsNullOrWhiteSpace(requestParameter.MerchantId))
            {
                requestParameter.MerchantId = merchant.MerchantId.ToString("0");
            }
            else if (requestParameter.MerchantId.Trim() != merchant.MerchantId.ToString("0"))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }
            var terminal = RequestUser.TerminalNodeId == null ? null : TerminalDBHelper.GetTerminal(RequestUser.TerminalNodeId.Value);
            if (terminal != null && string.IsNullOrWhiteSpace(requestParameter.TerminalId))
            {
                requestParameter.TerminalId = terminal.TerminalId.ToString("0");
            }
            else if (terminal != null && requestParameter.TerminalId.Trim() != terminal.TerminalId.ToString("0"))
            {
                throw new SOLRANEXBusinessException(MwServerConstants.NotAuthorized);
            }
        }

        private void CheckApiKey(T requestParameter)
        {
            RequestAuthType = AuthType.ApiKey;
            var missing = new[]
            {
                new { Name = MwServerConstants.MerchantId, Value = requestParameter.MerchantId },
                new { Name = MwServerConstants.TerminalId, Value = requestParameter.TerminalId },
                new { Name = MwServerConstants.DateTimeLocalTrxn, Value = requestParameter.DateTimeLocalTrxn },
                new { Name = MwServerConstants.SecureHash, Value = requestParameter.SecureHash }
            }.Where(f => string.IsNullOrWhiteSpace(f.Value)).Select(f => f.Name).ToList();
            if (missing.Any())
            {
                throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, string.Join(",", missing)));
            }
            ValidateTerminalWithMerchant(requestParameter, out bankId);
            ValidateRequestSecureHash(requestParameter, requestParameter.SecureHash, CurrCommunicationLog, null);
            RequestUser = UserProfileDBHelper.GetMerchantUserProfiles(requestMerchant.MerchantRefId).FirstOrDefault();
        }

        /// <summary>
        /// Checks a hash signed with the merchant's secure key (the request's merchant, or the one its
        /// MerchantId names) over the given fields, or GetSecureHashData, plus MerchantId, TerminalId and DateTimeLocalTrxn.
        /// </summary>
        protected void ValidateRequestSecureHash(T requestParameter, string secureHash, long communicationLogId, Dictionary<string, string> secureHashData)
        {
            decimal merchantId;
            var merchant = requestMerchant ?? (decimal.TryParse(requestParameter.MerchantId, out merchantId) ? MerchantDBHelper.GetMerchantByMerchantId(merchantId, false) : null);
            var data = secureHashData ?? GetSecureHashData(requestParameter) ?? new Dictionary<string, string>();
            data[MwServerConstants.MerchantId] = requestParameter.MerchantId;
            data[MwServerConstants.TerminalId] = requestParameter.TerminalId;
            data[MwServerConstants.DateTimeLocalTrxn] = requestParameter.DateTimeLocalTrxn;
            if (merchant == null || !SecureHash.GenerateSecureHash(SecureHash.ComposeData(data), RC4DataEncryption.DecryptData(merchant.MerchantSecureKey) ?? string.Empty)
                .Equals(secureHash, StringComparison.OrdinalIgnoreCase))
            {
                throw new SOLRANEXBusinessException(GetErrorMessage(ErrorMessagesEnum.InvalidSecureHashValue));
            }
        }

        /// <summary>The text trimmed; null becomes empty.</summary>
        protected string GetStringSafe(string value)
        {
            return value?.Trim() ?? string.Empty;
        }

        /// <summary>The fields of the request, besides MerchantId, TerminalId and DateTimeLocalTrxn, that its SecureHash signs.</summary>
        protected virtual Dictionary<string, string> GetSecureHashData(T requestParameter)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>Loads the merchant and terminal of the request and checks that the terminal is the merchant's.</summary>
        protected void ValidateTerminalWithMerchant(T requestParameter, out int? merchantBankId)
        {
            decimal merchantId, terminalId;
            if (!decimal.TryParse(requestParameter.MerchantId, out merchantId)
                || (requestMerchant = MerchantDBHelper.GetMerchantByMerchantId(merchantId, false)) == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotExistsError);
            }
            merchantChannel = new FetchMerchantChannel().ExecuteOperation(new FetchMerchantChannelReq { Merchant = requestMerchant });
            if (!decimal.TryParse(requestParameter.TerminalId, out terminalId)
                || (requestTerminal = TerminalDBHelper.GetTerminalByTerminalId(terminalId)) == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TerminalNotExistsError);
            }
            var terminalMerchant = TerminalMerchantDBHelper.GetTerminalMerchantByNodeId(requestTerminal.NodeId, requestMerchant.MerchantRefId);
            if (terminalMerchant == null || !terminalMerchant.IsPrimary)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.TerminalNotMerchant);
            }
            if (requestMerchant.BankId == null)
            {
                throw new SOLRANEXBusinessException(MwServerConstants.InvalidMerchantBank);
            }
            merchantBankId = requestMerchant.BankId;
        }

        /// <summary>
        /// Whether the merchant may be served through the host: the host exists, the bank takes e-commerce when
        /// isEcommerce is asked, and for Samsung Pay it is the CyberSource host of a CyberSource merchant.
        /// </summary>
        protected bool ValidateHostWithBankConfg(int hostRefId, bool isEcommerce, BankConfiguration bankConfiguration, Merchant merchant, bool isSamsungPay = false)
        {
            var host = Server.HostsFactory.GetHost(hostRefId);
            if (host == null || bankConfiguration == null || (isEcommerce && !bankConfiguration.IsEcommerce))
            {
                return false;
            }
            return !isSamsungPay || (host.MessageFormat == MessageFormat.CyberSource && merchant.IsCyberSource);
        }

        /// <summary>Stores a 3-D Secure transaction of the request's merchant and terminal under its token.</summary>
        protected void Create3DSTxn(T requestParameter, ThreeDSTrxn threeDSTrxn, Guid token, ThreeDSTxnStatus status)
        {
            threeDSTrxn.ThreeDSTxnGuid = token;
            threeDSTrxn.TxnStatus = (int)status;
            threeDSTrxn.MerchantRefId = requestMerchant.MerchantRefId;
            threeDSTrxn.TerminalNodeId = requestTerminal.NodeId;
            threeDSTrxn.OriginalRequest = GetRequestForLog(requestParameter);
            DataAccess.Execute("insert into \"ThreeDSTrxn\" (\"ThreeDSTxnGuid\", \"TxnStatus\", \"MerchantRefId\", \"TerminalNodeId\", \"ReturnURL\", \"ResponseURL\","
                + " \"GatewayType\", \"Currency\", \"Amount\", \"PaymentServerURL\", \"MerchTxnRef\", \"OrderInfo\", \"Command\", \"OriginalRequest\", \"CreateDate\")"
                + " values (@ThreeDSTxnGuid, @TxnStatus, @MerchantRefId, @TerminalNodeId, @ReturnURL, @ResponseURL, @GatewayType, @Currency, @Amount,"
                + " @PaymentServerURL, @MerchTxnRef, @OrderInfo, @Command, @OriginalRequest, now())", threeDSTrxn);
        }

        /// <summary>
        /// Sends a mail from the bank's MailFrom address (or Web.config's), with the header image embedded in the HTML body.
        /// With a bank notification, the bank's notification host is told first; unless sendIfNoAck, the mail goes only when it took it.
        /// </summary>
        protected bool SendEmail(string to, string subject, string body, bool sendIfNoAck, List<System.Net.Mail.Attachment> attachments, long? bankId = null,
            System.Net.Mail.LinkedResource headerImage = null, bool htmlBody = false, BankNotificationModel bankNotification = null)
        {
            var hostRefId = bankNotification != null && bankId.HasValue ? CacheManager.Instance.GetBankConfiguration(bankId.Value)?.HostRefIdForNotification : null;
            var acknowledged = hostRefId.HasValue && Server.HostsFactory.GetHost(hostRefId.Value)?.SendNotification(bankNotification) == RoutingResult.Success;
            if (hostRefId.HasValue && !acknowledged && !sendIfNoAck)
            {
                return false;
            }
            try
            {
                using (var message = new System.Net.Mail.MailMessage())
                using (var client = new System.Net.Mail.SmtpClient())
                {
                    string from = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MailFrom, bankId);
                    if (!string.IsNullOrWhiteSpace(from))
                    {
                        message.From = new System.Net.Mail.MailAddress(from);
                    }
                    message.To.Add(to);
                    message.Subject = subject;
                    message.IsBodyHtml = htmlBody || headerImage != null;
                    if (headerImage == null)
                    {
                        message.Body = body;
                    }
                    else
                    {
                        var view = System.Net.Mail.AlternateView.CreateAlternateViewFromString(body ?? string.Empty, null, System.Net.Mime.MediaTypeNames.Text.Html);
                        view.LinkedResources.Add(headerImage);
                        message.AlternateViews.Add(view);
                    }
                    attachments?.ForEach(message.Attachments.Add);
                    client.Send(message);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                return false;
            }
        }

        protected void GetSystemMode()
        {
            systemMode = (SystemMode)CacheManager.Instance.ProductInfo.SystemMode;
        }
    }
}
