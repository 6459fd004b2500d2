/*
 * Returns every merchant's id, name, contact phone and coordinates to a caller that gives a bank
 * id and, when secure hashing is configured, a matching secure hash. ValidateRequest and
 * BeforeExecute do not throw on bad input. Instead they set isRequestValid and validationEx, which
 * Execute reads before doing any work, so it depends on both having run first. Execute rethrows
 * any stored validation failure into its own catch block. That block maps the exception message to
 * an error message, saves the communication log and logs the exception. When an exception number
 * comes back, it prefixes the message with a ticket and logs an encrypted copy of the response.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRANEX.PayLinkManagement
{
    public class FetchAllMerchantDataService : FetchAllMerchantDataService<FetchAllMerchantReq, FetchAllMerchantRes>
    {
    }

    public class FetchAllMerchantDataService<T, R> : CubeOperationBase<T, R> where T : FetchAllMerchantReq, new() where R : FetchAllMerchantRes, new()
    {
        /// <summary>
        /// Id written by SaveCommunicationLogsAndExceptionLogs; stays 0 when no log was saved, and
        /// the encrypted-response logging is skipped in that case.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// False until ValidateRequiredFields succeeds; cleared again by a failed hash check or by
        /// any exception in BeforeExecute.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// The exception Execute rethrows when the request is invalid; every validation failure
        /// path stores its exception here.
        /// </summary>
        protected Exception validationEx = null;

        protected long? bankId;
        protected Merchant requestMerchant = null;
        protected Terminal requestTerminal = null;

        /// <summary>
        /// Records the outcome instead of throwing, so a missing field is reported through
        /// Execute's normal error handling and logging.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            isRequestValid = ValidateRequiredFields(requestParameter);
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                if (isRequestValid)
                {
                    // Runs only for requests that already passed the required-field check; an
                    // exception here marks the request invalid through the catch below.
                    FillInternalRequest(requestParameter);

                    if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                    {
                        // Overwrites the earlier result, so a hash mismatch alone is enough to
                        // reject a request that had all its fields.
                        isRequestValid = ValidateRequestSecureHash(requestParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                validationEx = ex;
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            try
            {
                // Sends validation failures through the same catch as runtime failures, so they
                // get the same message mapping and logging.
                if (isRequestValid == false)
                    throw validationEx;

                List<Merchant> merchantsList = MerchantDBHelper.GetAllMerchants(false);
                List<MerchantDataModel> merchantListResponse = new List<MerchantDataModel>();

                // A null or empty merchant list still produces a successful response with an empty
                // Merchants list.
                if (merchantsList != null && merchantsList.Any())
                {
                    foreach (var merchant in merchantsList)
                    {
                        MerchantDataModel merchantDataModel = new MerchantDataModel();
                        merchantDataModel.MerchantId = merchant.MerchantId;
                        merchantDataModel.MerchantName = merchant.MerchantName;
                        merchantDataModel.ContactPersonPhone = merchant.ContactPersonPhone;
                        merchantDataModel.Lat = merchant.Lat;
                        merchantDataModel.Lang = merchant.Lang;
                        merchantListResponse.Add(merchantDataModel);
                    }
                }
                responseParameter.Merchants = merchantListResponse;
                responseParameter.Message = SuccessEnum.Success.ToString();
                responseParameter.Success = true;
                // Serialized before logging so the saved communication log holds the final
                // response.
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                SaveCommunicationLogsAndExceptionLogs(new CommunicationLog { RequestDateTime = requestParameter.DateTimeLocalTrxn }, out currCommunicationLog);
            }
            catch (Exception ex)
            {
                responseParameter.Success = false;
                string errorMessage;
                // Example: a hash mismatch throws with MwServerConstants.InvalidRequest, so the
                // caller sees the invalidLoginSession message. A missing-field error matches
                // neither constant and falls through to InternalServerError.
                if (ex.Message.Equals(MwServerConstants.InvalidRequestPayLink))
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.inavlidRequestFormat);
                }
                else if (ex.Message.Equals(MwServerConstants.InvalidRequest))
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.invalidLoginSession);
                }
                else
                {
                    errorMessage = GetErrorMessage(ErrorMessagesEnum.InternalServerError);
                }

                responseParameter.Message = errorMessage;
                InternalResponse = JsonConvert.SerializeObject(responseParameter);
                // Saved before LogException so the exception can be linked to
                // currCommunicationLog.
                SaveCommunicationLogsAndExceptionLogs(new CommunicationLog { RequestDateTime = requestParameter.DateTimeLocalTrxn }, out currCommunicationLog);
                long exceptionNumber = LogManager.LogException(ex, currCommunicationLog);

                if (exceptionNumber > 0)
                {
                    // The ticket, built from ErrorTicketFormat and the exception number, is put in
                    // front of the message and separated from it by a colon.
                    errorMessage = string.Format(MwServerConstants.ErrorTicketFormat, exceptionNumber) + ":" + errorMessage;
                    responseParameter.Message = errorMessage;
                    // logs the external  response
                    if (currCommunicationLog > 0)
                    {
                        // Logs the ticket-prefixed response in encrypted form. InternalResponse
                        // was serialized earlier and still holds the message without the ticket.
                        string encryptedResponse = RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter));
                        LogManager.LogCommunicationMessageAsync(null, encryptedResponse, null, null, 0, null, null, null, null, 0, null, currCommunicationLog, null);
                    }
                }
            }
        }


        /// <summary>
        /// Collects missing field names into a comma-separated list and throws them as one error.
        /// The catch stores that error and logs it with communication log id 0, then the method
        /// returns false.
        /// </summary>
        private bool ValidateRequiredFields(T request)
        {
            try
            {
                string fields = string.Empty;

                // A zero or negative BankId counts as missing.
                if (request.BankId <= 0)
                {
                    fields += "," + MwServerConstants.BankId;
                }

                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    if (string.IsNullOrWhiteSpace(request.SecureHash))
                    {
                        fields += "," + MwServerConstants.SecureHash;
                    }
                }

                if (!string.IsNullOrWhiteSpace(fields))
                {
                    // Every name is appended with a leading comma; trimming turns
                    // ",BankId,SecureHash" into "BankId,SecureHash".
                    fields = fields.Trim(',');
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, fields));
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
        /// Recomputes the hash from BankId and DateTimeLocalTrxn and compares it with the request's
        /// value. Failures are stored in validationEx and ListExceptionDetails, and the method
        /// returns false instead of throwing.
        /// </summary>
        private bool ValidateRequestSecureHash(T transaction)
        {
            try
            {
                Dictionary<String, String> requestParameters = new Dictionary<string, string>();
                // Format "0" writes the id with no decimals or group separators, so the hashed
                // text is the plain integer.
                requestParameters.Add(MwServerConstants.BankId, transaction.BankId.ToString("0"));
                requestParameters.Add(MwServerConstants.DateTimeLocalTrxn, transaction.DateTimeLocalTrxn);

                string data = ComposeData(requestParameters);
                string hashValue = string.Empty;

                try
                {
                    // A failure while computing the hash is logged and replaced by
                    // SecureHashError, which Execute maps to InternalServerError.
                    hashValue = SecureHash.GenerateSecureHash(data, MwServerConstants.TerminalSecretKey);
                }
                catch (Exception exp)
                {
                    //exception while generating SecureHash at CUBE side
                    LogManager.LogException(exp, 0);
                    throw new SOLRANEXSystemException(MwServerConstants.SecureHashError);
                }
                // Exact, case-sensitive string comparison.
                if (transaction.SecureHash != hashValue)
                {
                    //SecureHash comparison failed
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
                return true;
            }
            catch (Exception ex)
            {
                validationEx = ex;
                ListExceptionDetails.Add(new ExceptionDetails(ex));
                return false;
            }
        }

        /// <summary>
        /// Builds "key=value" pairs joined by '&amp;' after sorting by key; for example {b:2, a:1}
        /// gives "a=1&amp;b=2". A null or empty dictionary yields an empty string.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
                return string.Empty;

            string data = string.Empty;
            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (KeyValuePair<string, string> parameter in requestParameters)
            {
                data += string.Format("{0}={1}&", parameter.Key, parameter.Value);
            }
            // Removes the '&' left after the last pair.
            return data.Trim('&');
        }
    }
}
