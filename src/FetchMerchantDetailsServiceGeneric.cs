/*
 * Answers a payment-link request for a merchant's details: which payment channels it may offer,
 * its name, address, city, currency, bank logo and terminal data. ValidateRequest checks the
 * required fields and sets isRequestValid. BeforeExecute narrows that flag with the secure-hash
 * check, finds the default web terminal for QR links, and loads the merchant, its channel and its
 * terminal into shared fields. Execute reads those fields to fill the response. A validation
 * failure is kept in validationEx and surfaces only in Execute, which turns every error into a
 * localized message, a communication log and an error ticket.
 */
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Common.Message.Framework.core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRANEX.DBHelper;
using Common.Constants;
using Common.Constants.Resources;
using Common.DbPropertyLayer;
using SOLRANEX.Security;
using Common.Message.CubeMessages;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// T and R must derive from the fetch request and response and have parameterless constructors,
    /// so derived services can extend the messages while keeping this flow.
    /// </summary>
    public class FetchMerchantDetailsService<T, R> : CubeOperationBase<T, R>
        where T : FetchMerchantDetailsReq, new()
        where R : FetchMerchantDetailsRes, new()
    {
        /// <summary>
        /// Compared against Terminal fields below. The QR path picks a default terminal of
        /// WebTerminalTypeId, and the Tahweel and mVisa checks tell main terminals from
        /// sub-terminals by MainTerminalTypeId.
        /// </summary>
        private const int WebTerminalTypeId = 103;
        private const int MainTerminalTypeId = 104;
        private const int ActiveTerminalStatus = 0;

        /// <summary>
        /// Zero until SaveCommunicationLogsAndExceptionLogs assigns it in Execute, so exceptions
        /// logged during validation carry 0.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Starts false; only ValidateRequest can set it true, and the hash and merchant-terminal
        /// checks run only while it is still true.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// The last validation exception, passed as the inner exception when Execute rejects the
        /// request.
        /// </summary>
        protected Exception validationEx = null;

        /// <summary>
        /// Set in BeforeExecute and read without null checks in Execute. Execute only gets past its
        /// first check when ValidateTerminalWithMerchant succeeded, and that call sets the
        /// merchant, the terminal and the channel.
        /// </summary>
        protected Merchant requestMerchant = null;
        protected Terminal requestTerminal = null;

        protected FetchMerchantChannelRes merchantChannel = null;
        /// <summary>
        /// Set through the out parameter of ValidateTerminalWithMerchant, and used for bank-level
        /// settings and the bank communicator.
        /// </summary>
        protected long? bankId;

        /// <summary>
        /// Only records the outcome. A missing field is kept in validationEx rather than thrown, so
        /// the later steps still run and Execute builds the error response.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            isRequestValid = ValidateRequiredFields(requestParameter);
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                FillInternalRequest(requestParameter);

                //SecureHash validation
                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    // The hash covers the TerminalId as sent; on a QR request it is checked before
                    // the default web terminal replaces that id below.
                    if (isRequestValid)
                        isRequestValid = ValidateRequestSecureHash(requestParameter, currCommunicationLog);
                }

                //If QR request, then get default web terminal by merchantId
                if (requestParameter.IsQRLink)
                {
                    // QR requests may omit TerminalId, so the merchant is looked up first to find
                    // its terminal.
                    requestMerchant = MerchantDBHelper.GetMerchantByMerchantId(requestParameter.MerchantId, false);
                    if (requestMerchant == null)
                    {
                        // Unlike the validation helpers, these throws reach the catch below, which
                        // records them and marks the request invalid.
                        throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotExistsError);
                    }

                    if (!requestMerchant.QRLink)
                    {
                        throw new SOLRANEXSystemException("Merchant not allowed QR Link");
                    }

                    var terminals = TerminalDBHelper.GetAllTerminalsByMerchantRefId(requestMerchant.MerchantRefId);

                    // When the merchant has no terminals, nothing is thrown here and TerminalId
                    // stays as sent, so the terminal lookup in ValidateTerminalWithMerchant
                    // decides.
                    if (terminals != null && terminals.Any())
                    {
                        // Takes the first terminal that is both of the web type and flagged as
                        // default; a default terminal of another type is not picked.
                        var terminal = terminals.FirstOrDefault(x => x.TerminalTypeId == WebTerminalTypeId && x.IsDefaultTerminal);

                        if (terminal != null)
                        {
                            requestTerminal = terminal;
                            // Written back into the request, so the merchant-terminal check and
                            // DefaultWebTerminalId use the chosen terminal.
                            requestParameter.TerminalId = (long)terminal.TerminalId;
                        }
                        else
                        {
                            throw new SOLRANEXSystemException("No Default web terminal related to this merchant");
                        }
                    }
                }

                // Loads the merchant, channel and terminal that Execute reads, reloading the
                // merchant even on the QR path.
                if (isRequestValid)
                    isRequestValid = ValidateTerminalWithMerchant(requestParameter, currCommunicationLog, out bankId);
            }
            catch (Exception ex)
            {
                // Errors are collected rather than thrown, so Execute can still build and log an
                // error response.
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                BankConfiguration bankConfiguration = null;
                // Stops here for any failed check, wrapping the stored validation error; the catch
                // below turns it into the response message.
                if (!isRequestValid) throw new SOLRANEXSystemException(MwServerConstants.InvalidRequestPayLink, validationEx);
                // A missing BankId reads as 0, though ValidateTerminalWithMerchant has already
                // rejected merchants without a bank.
                bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestMerchant.BankId.GetValueOrDefault());
                // Points are offered only when the bank has a points host and the channel has a
                // touch-point account; if either is missing, the flag is false.
                responseParameter.IsAllowPayByPoint = (!bankConfiguration.HostRefIdForPoints.HasValue || !merchantChannel.TouchPointAccountId.HasValue) ? false : true;
                responseParameter.IsMeeza = merchantChannel.IsMeeza;
                responseParameter.IsNPG = merchantChannel.IsNPG;
                // Each card gateway needs both an account on the channel and the matching flag on
                // the merchant.
                responseParameter.IsMiGS = merchantChannel.MiGSAccountId != null && merchantChannel.MiGSAccountId.Any() && requestMerchant.IsMIGS;
                responseParameter.IsMPGS = merchantChannel.MPGSAccountId != null && merchantChannel.MPGSAccountId.Any() && requestMerchant.IsMPGS;
                responseParameter.IsCyberSource = merchantChannel.CyberSourceAccountId != null && merchantChannel.CyberSourceAccountId.Any() && requestMerchant.IsCyberSource;
                responseParameter.IsTokenized = requestMerchant.IsTokenized;
                responseParameter.IsApplePay = requestMerchant.IsApplePay;

                // The Apple Pay identifier is filled only when the account id is set and the
                // account is found; otherwise it is left empty.
                if (responseParameter.IsApplePay && requestMerchant.ApplePayAccountId != null)
                {
                    var applePayAccount = ApplePayAccountDBHelper.GetApplePayAccount(requestMerchant.ApplePayAccountId.GetValueOrDefault());
                    if (applePayAccount != null)
                    {
                        responseParameter.ApplePayInternalMerchantIdentifier = applePayAccount.InternalMerchantIdentifier;
                    }
                }

                // A null EPG account id counts as 0, so only a positive id enables EPG.
                responseParameter.IsEPG = (merchantChannel.EPGAccountId ?? 0) > 0 ? true : false;
                responseParameter.IsPayLink = merchantChannel.IsPayLink;
                responseParameter.Enforce3DSecure = merchantChannel.Enforce3DSecure;
                // An Arabic request gets the Arabic name unless that name is blank; an Arabic
                // request for a merchant with an empty MerchantNameAr still gets MerchantName.
                responseParameter.MerchantName = (RequestLanguage == CUBELang.Arabic && !string.IsNullOrWhiteSpace(requestMerchant.MerchantNameAr)) ? requestMerchant.MerchantNameAr : requestMerchant.MerchantName;
                responseParameter.MerchantCategoryCode = Convert.ToString(requestMerchant.CategoryCodeId);
                // A missing CountryId is looked up as 0, and when no country matches, the QR
                // default country code is used.
                var country = CacheManager.Instance.CountryList.FirstOrDefault(s => s.Id == merchantChannel.CountryId.GetValueOrDefault());
                if (country != null)
                {
                    responseParameter.CountryCode = country.Iso;
                }
                else
                {
                    responseParameter.CountryCode = QRConstants.CountryCode;
                }
                responseParameter.Status = requestTerminal.Status;
                responseParameter.TermsAndConditions = merchantChannel.TermsAndConditions;
                responseParameter.TermsAndConditionsEnabled = merchantChannel.TermsAndConditionsEnabled;
                responseParameter.IsSVA = requestMerchant.IsSVAAccount;
                responseParameter.MerchantSecureKey = merchantChannel.MerchantSecureKey;
                responseParameter.IsLBAnonymousSecureHashVersionTwo = requestMerchant.IsLBAnonymousSecureHashVersionTwo;
                // When the state is not found, the null name concatenates as empty, so Address1
                // "12 Main St" becomes "12 Main St-".
                responseParameter.Address = requestMerchant.Address1 + "-" + CacheManager.Instance.StateList.FirstOrDefault(x => x.Id == requestMerchant.StateId)?.Name;
                responseParameter.MerchantPayLinkUrl = requestMerchant.MerchantPayLinkUrl;
                // The MailFrom setting for the merchant's bank.
                responseParameter.EmailSenderAddress = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.MailFrom, bankId);
                var activeSMSAPI = ActiveSMSApi(requestMerchant.BankId);
                if (!string.IsNullOrWhiteSpace(activeSMSAPI))
                {
                    // The sender name is set only when the bank's active SMS API is UpgMessaging
                    // (compared case-insensitively), UpgSetSenderNameByBank is true, and the bank
                    // has a non-empty sender name.
                    if (SMSAPIType.UpgMessaging.ToString().Equals(activeSMSAPI, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Convert.ToBoolean throws on text other than true or false, which ends in
                        // the internal-error response.
                        if (Convert.ToBoolean(SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.UpgSetSenderNameByBank)))
                        {
                            var smsSenderName = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.UpgSmsSenderName, requestMerchant.BankId);
                            if (!string.IsNullOrEmpty(smsSenderName))
                            {
                                responseParameter.SMSSenderName = smsSenderName;
                            }
                        }
                    }
                }
                responseParameter.BankConfiguration = bankConfiguration;
                var bank = BankDBHelper.GetBank(requestMerchant.BankId.GetValueOrDefault());
                if (bank != null && bank.Logo != null)
                {
                    // The logo bytes are embedded as a base64 data URI with a gif media type.
                    responseParameter.MerchantBankLogo = string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(bank.Logo));
                }

                // The city is set only when the merchant has a state id and that state is in the
                // cached list.
                if (requestMerchant.StateId.HasValue)
                {
                    var state = CacheManager.Instance.StateList.FirstOrDefault(s => s.Id == requestMerchant.StateId.GetValueOrDefault());
                    if (state != null)
                    {
                        responseParameter.MerchantCity = state.Name;
                    }
                }

                //Terminal info
                if (requestTerminal.IsCard && (bankConfiguration.IsPos || bankConfiguration.IsEcommerce))
                {
                    // Card payment needs the terminal's card flag and a POS- or e-commerce-enabled
                    // bank; only then is the terminal's public key returned.
                    responseParameter.IsCard = true;
                    responseParameter.TerminalPublicKey = requestTerminal.WT_PublicKey;
                }
                responseParameter.TerminalTypeId = requestTerminal.TerminalTypeId;

                // A sub-terminal's parent, fetched at most once and shared by the Tahweel and
                // mVisa checks below.
                Terminal parentSubTerminal = null;
                //Tahweel information
                if (merchantChannel.WalletAccountId.HasValue && merchantChannel.IsTahweel && requestTerminal.IsTahweel)
                {
                    //Main terminal with status active
                    if (requestTerminal.TerminalTypeId == MainTerminalTypeId && requestTerminal.Status == ActiveTerminalStatus && !requestTerminal.SuspendTahweel)
                    {
                        // A main terminal qualifies on its own active status and its own Tahweel
                        // suspension flag.
                        responseParameter.IsTahweel = true;
                    }
                    //SubTerminal for main terminal with status and state active and no suspend wallet
                    else if (requestTerminal.TerminalTypeId != MainTerminalTypeId && requestTerminal.DigQRNodeId.HasValue)
                    {
                        // A sub-terminal is judged by its parent, found through DigQRNodeId: the
                        // parent must be active and not suspended for Tahweel.
                        parentSubTerminal = TerminalDBHelper.GetTerminal(requestTerminal.DigQRNodeId.Value);
                        if (parentSubTerminal != null && parentSubTerminal.Status == ActiveTerminalStatus && !parentSubTerminal.SuspendTahweel)
                        {
                            responseParameter.IsTahweel = true;
                        }
                    }
                }

                // In the LocalForServer environment, a UPG channel replaces the result above with
                // the UPG account's Meeza digital flag, whatever the earlier checks decided.
                if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.LocalForServer.ToString() && merchantChannel.IsUPG)
                {
                    var UPGAccountData = UPGAccountDataDBHelper.GetUPGAccountData(merchantChannel.UPGAccountId);
                    responseParameter.IsTahweel = UPGAccountData.IsMeezaDigitalEnabled;
                }

                if (responseParameter.IsTahweel)
                {
                    // Set only when Tahweel ends up on after that override; IsSubAgg is true when
                    // the merchant has an aggregator.
                    responseParameter.IsAllowM2M = requestMerchant.AllowM2M;
                    responseParameter.IsSubAgg = requestMerchant.AggregatorId != null;
                }

                //mVisa information
                if (merchantChannel.mVisaAccountId.HasValue && merchantChannel.IsmVisa && requestTerminal.IsMVisa && bank != null)
                {
                    //Main terminal with status active
                    if (requestTerminal.TerminalTypeId == MainTerminalTypeId && requestTerminal.Status == ActiveTerminalStatus && !requestTerminal.SuspendmVisa)
                    {
                        // mVisa follows the Tahweel rules with the mVisa suspension flags, and
                        // also requires the bank to have been found.
                        responseParameter.IsmVisa = true;
                    }
                    //SubTerminal for main terminal with status and state active and no suspend 
                    else if (requestTerminal.TerminalTypeId != MainTerminalTypeId && requestTerminal.DigQRNodeId.HasValue)
                    {
                        // Reuses the parent already fetched for Tahweel, if there is one.
                        if (parentSubTerminal == null)
                            parentSubTerminal = TerminalDBHelper.GetTerminal(requestTerminal.DigQRNodeId.Value);
                        if (parentSubTerminal != null && parentSubTerminal.Status == ActiveTerminalStatus && !parentSubTerminal.SuspendmVisa)
                        {
                            responseParameter.IsmVisa = true;
                        }
                    }
                }

                if (SOLRANEX_App_GlobalResources.EnvironmentName == EnvironmentName.LocalForServer.ToString() && merchantChannel.IsUPG)
                {
                    var UPGAccountData = UPGAccountDataDBHelper.GetUPGAccountData(merchantChannel.UPGAccountId);
                    // The same environment override, using the UPG account's mVisa flag.
                    responseParameter.IsmVisa = UPGAccountData.IsmVisaEnabled;
                }

                if (merchantChannel.CyberSourceAccountId != null && merchantChannel.CyberSourceAccountId.Any())
                {
                    // Only the first CyberSource account of the channel is used.
                    var cybersourceAccount = merchantChannel.CyberSourceAccountId.FirstOrDefault();

                    if (cybersourceAccount != null)
                    {
                        if (!string.IsNullOrWhiteSpace(cybersourceAccount.FingerPrintOrgId))
                        {
                            // The fingerprint script address takes the account's FingerPrintOrgId
                            // and its RC4-decrypted MerchantId as the session id.
                            responseParameter.CyberSourceFingerPrintUrl = string.Format("https://h.online-metrix.net/fp/tags.js?org_id={0}&session_id={1}", cybersourceAccount.FingerPrintOrgId, RC4DataEncryption.DecryptData(cybersourceAccount.MerchantId));
                        }

                        if (!string.IsNullOrWhiteSpace(cybersourceAccount.SamsungPayServiceId))
                        {
                            // Samsung Pay is allowed when any of the bank's e-commerce hosts
                            // passes ValidateHostWithBankConfg for this bank configuration and
                            // merchant. The loop stops at the first host that passes. With no
                            // communicator or no hosts, the flag keeps its default.
                            var bankCommunicator = MWServer.Instance.BankFactory.GetBank(bankId);
                            if (bankCommunicator != null)
                            {
                                if (bankCommunicator.HostsOrderEcommerce != null)
                                {
                                    var hostsOrderEcommerce = bankCommunicator.HostsOrderEcommerce;
                                    if (hostsOrderEcommerce != null && hostsOrderEcommerce.Any())
                                    {
                                        var isEqual = false;

                                        foreach (int hostRefId in hostsOrderEcommerce)
                                        {
                                            isEqual = ValidateHostWithBankConfg(hostRefId, true, bankConfiguration, requestMerchant, true);
                                            if (isEqual)
                                                break;
                                        }

                                        responseParameter.IsAllowSamsungPay = isEqual;
                                    }
                                }
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(cybersourceAccount.AggregatorId))
                        {
                            responseParameter.AggregatorId = cybersourceAccount.AggregatorId;
                        }
                    }
                }

                if (requestMerchant.QRLink)
                {
                    // For QR-link merchants this is the request's TerminalId, which BeforeExecute
                    // replaced with the default web terminal on QR requests.
                    responseParameter.DefaultWebTerminalId = requestParameter.TerminalId;
                }
                var settlement = MerchantSettlementDBHelper.GetMerchantSettlement(requestMerchant.SettlementId.GetValueOrDefault());
                if (settlement != null)
                {
                    // SettCurrency is parsed as an int; text that is not a number throws and ends
                    // in the internal-error response.
                    responseParameter.DefaultCurrency = int.Parse(settlement.SettCurrency);
                }
                responseParameter.Message = SuccessEnum.Success.ToString();
                responseParameter.Success = true;
                // Serialized only after every field is filled; a failure while filling fields is
                // logged from the catch instead.
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                
                // Assigns currCommunicationLog; the log records the merchant and terminal taken
                // from FillCommunicationLogObj.
                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);
            }
            catch (Exception exp)
            {
                responseParameter.Success = false;
                string errorMessage;
                // The error is chosen by exact message text: the two invalid-request constants map
                // to their own messages, and everything else maps to an internal server error.
                if (exp.Message.Equals(MwServerConstants.InvalidRequestPayLink))
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.InvalidRequestPayLink);
                }
                else if (exp.Message.Equals(MwServerConstants.InvalidRequest))
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.InvalidRequest);
                }
                else
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.InternalServerError);
                }
                responseParameter.Message = errorMessage;
                // Serialized before any ticket is added, so InternalResponse keeps the message
                // without the ticket prefix.
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                
                // Saving the log first provides the id that the exception log and the later
                // response log attach to.
                SaveCommunicationLogsAndExceptionLogs(FillCommunicationLogObj(requestParameter), out currCommunicationLog);

                // When a ticket number comes back, the message becomes the formatted ticket, a
                // colon, then the error text. If a log was saved, that final response is also
                // logged, encrypted with RC5DataEncryption, against the same log id.
                var errTicket = LogManager.LogException(exp, currCommunicationLog);
                if (errTicket > 0)
                {
                    errorMessage = string.Format(MwServerConstants.ErrorTicketFormat, errTicket) + ":" + errorMessage;
                    responseParameter.Message = errorMessage;
                    if (currCommunicationLog > 0)
                    {
                        string encryptedResponse = RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter));
                        LogManager.LogCommunicationMessageAsync(null, encryptedResponse, null, null, 0, null, null, null, null, 0, null, currCommunicationLog, null);
                    }
                }

            }
        }

        /// <summary>
        /// Collects every missing field before failing, so one error names them all: MerchantId 0
        /// and TerminalId 0 on a non-QR request build ",A,B" from the two field constants, trimmed
        /// to "A,B". TerminalId is not required for QR links, and SecureHash is required only while
        /// hashing is enabled. On failure the error goes to validationEx and is logged with log id
        /// 0, and the method returns false instead of throwing.
        /// </summary>
        private bool ValidateRequiredFields(T request)
        {
            try
            {
                string Message = string.Empty;

                if (request.MerchantId <= 0)
                {
                    Message = Message + "," + MwServerConstants.CardAcceptorIDcode;
                }

                if (!request.IsQRLink && request.TerminalId <= 0)
                {
                    Message = Message + "," + MwServerConstants.CardAcceptorTerminalID;
                }

                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    if (string.IsNullOrWhiteSpace(request.SecureHash))
                    {
                        Message = Message + "," + MwServerConstants.SecureHash;
                    }
                }

                if (!string.IsNullOrWhiteSpace(Message))
                {
                    Message = Message.Trim(',');
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, Message));
                }
                return true;
            }
            catch (Exception ex)
            {
                validationEx = ex;
                LogManager.LogException(ex, 0);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the expected hash from the terminal and merchant ids alone and compares it to
        /// the request's SecureHash by exact, case-sensitive string equality. A request with a
        /// ClientId is checked with the PWMS secret key, any other with the terminal secret key. A
        /// hashing failure becomes SecureHashError and a mismatch becomes InvalidRequest; both are
        /// stored in validationEx, and the method returns false.
        /// </summary>
        private bool ValidateRequestSecureHash(T transaction, long communicationLogId)
        {
            try
            {
                //Compose request string and generate secure hash
                Dictionary<string, string> requestParameters = new Dictionary<string, string>();
                requestParameters.Add(MwServerConstants.CardAcceptorTerminalID, transaction.TerminalId.ToString());
                // The merchant id is written with no fraction digits.
                requestParameters.Add(MwServerConstants.CardAcceptorIDcode, transaction.MerchantId.ToString("0"));

                string data = ComposeData(requestParameters);
                string secureHash = string.Empty;

                try
                {
                    string secureKey = string.Empty;

                    if (transaction.ClientId != null)
                        secureKey = MwServerConstants.PWMSSecretKey;
                    else
                        secureKey = MwServerConstants.TerminalSecretKey;

                    secureHash = SecureHash.GenerateSecureHash(data, secureKey);
                }
                catch (Exception hashEx)
                {
                    LogManager.LogException(hashEx, communicationLogId);
                    throw new SOLRANEXSystemException(MwServerConstants.SecureHashError);
                }

                if (transaction.SecureHash != secureHash)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                validationEx = ex;
                LogManager.LogException(ex, communicationLogId);
            }
            return false;
        }

        /// <summary>
        /// Joins the pairs as key=value in key order with "&amp;" between them, so {B:2, A:1} gives
        /// "A=1&amp;B=2" whatever the order of insertion; null input gives an empty string.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
            {
                return string.Empty;
            }

            string data = string.Empty;

            //Sort per key
            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var reqParameter in requestParameters)
            {
                data += string.Format("{0}={1}&", reqParameter.Key, reqParameter.Value);
            }

            // Trimming drops the separator left after the last pair.
            return data.Trim('&');
        }

        /// <summary>
        /// Loads the request's merchant, channel and terminal into the shared fields Execute uses,
        /// and returns the merchant's bank id. The terminal must exist and be linked to the
        /// merchant as primary, and the merchant must have a bank. Any failure is stored in
        /// validationEx and logged, and the method returns false with bankId null.
        /// </summary>
        private bool ValidateTerminalWithMerchant(T transaction, long communicationLogId, out long? bankId)
        {
            bankId = null;
            try
            {
                long terminalId = transaction.TerminalId;
                long merchantId = Convert.ToInt64(transaction.MerchantId);

                requestMerchant = MerchantDBHelper.GetMerchantByMerchantId(merchantId, false);
                if (requestMerchant == null)
                {
                    throw new SOLRANEXBusinessException(MwServerConstants.MerchantNotExistsError);
                }

                FetchMerchantChannel fetchOperations = new FetchMerchantChannel();
                // Fetched before the terminal checks, so the channel is already set even when a
                // later check fails.
                merchantChannel = fetchOperations.ExecuteOperation(new FetchMerchantChannelReq { Merchant = requestMerchant });

                // Replaces any terminal picked on the QR path with the one found by id.
                requestTerminal = TerminalDBHelper.GetTerminalByTerminalId(terminalId);
                if (requestTerminal == null)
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
                bankId = requestMerchant.BankId;

                return true;
            }
            catch (Exception ex)
            {
                validationEx = ex;
                LogManager.LogException(ex, communicationLogId);
            }
            return false;
        }

        /// <summary>
        /// Null-conditional reads, because this also runs from Execute's catch when validation may
        /// have failed before the merchant or terminal was loaded.
        /// </summary>
        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            return new CommunicationLog()
            {
                RequestDateTime = DateTime.Now.ToString(),
                MerchantRefId = requestMerchant?.MerchantRefId,
                TerminalNodeId = requestTerminal?.NodeId
            };
        }

        /// <summary>
        /// Uses the bank-level ActiveSMSApi setting when the bank is known, otherwise the global
        /// one.
        /// </summary>
        private string ActiveSMSApi(long? BankId)
        {
            if (BankId != null)
            {
                return SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.ActiveSMSApi, BankId);
            }
            else
            {
                return SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.ActiveSMSApi);
            }
        }
    }
}
