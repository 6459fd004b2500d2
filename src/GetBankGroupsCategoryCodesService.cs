/*
 * Returns a bank's groups, each with the merchant category codes attached to it. ValidateRequest
 * throws for an unknown or inactive bank, then stores the required-field check in isRequestValid.
 * BeforeExecute fills the internal request and, when secure hashing is switched on in
 * configuration, recomputes and compares the hash. Execute reads flat group/category rows and
 * regroups them. isRequestValid carries the outcome across these calls, so they must run in that
 * order on the same instance.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Framework.Core;
using Framework.Manager;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace SOLRANEX.PayLinkManagement
{
    public class GetBankGroupsCategoryCodesService : GetBankGroupsCategoryCodesService<GetBankGroupsCategoryCodesReq, GetBankGroupsCategoryCodesRes> { }
    public class GetBankGroupsCategoryCodesService<T, R> : CubeOperationBase<T, R>
        where T : GetBankGroupsCategoryCodesReq, new()
        where R : GetBankGroupsCategoryCodesRes, new()
    {
        #region Fields
        /// <summary>
        /// Set by ValidateRequest, possibly cleared by BeforeExecute, and read by Execute to choose
        /// between data and an invalid-request response.
        /// </summary>
        protected bool isRequestValid = false;

        /// <summary>
        /// Used only as the log id when hash errors are logged; nothing in this class changes it
        /// from 0.
        /// </summary>
        protected long currCommunicationLog = 0;
        #endregion

        protected override void ValidateRequest(T requestParameter)
        {
            BankCommunicator bankCommunicator = Framework.Core.MWServer.Instance.BankFactory.BankList
                .FirstOrDefault(x => x.Id == requestParameter.BankId);

            if (bankCommunicator == null)
            {
                throw new SOLRANEXSystemException(MwServerConstants.InvalidBankId);
            }

            // An existing bank is still refused when it is inactive.
            if (bankCommunicator != null && !bankCommunicator.IsActive)
            {
                throw new SOLRANEXSystemException("Bank is not active.");
            }


            // Missing fields do not throw here: ValidateRequiredFields logs them and returns
            // false, which later becomes an invalid-request response.
            isRequestValid = ValidateRequiredFields(requestParameter);
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                FillInternalRequest(requestParameter);

                // The hash is checked only when the required fields are present; otherwise the
                // failure message is written here and again by Execute.
                if (isRequestValid)
                {
                    if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                    {
                        // A hash mismatch only clears isRequestValid; Execute then writes the
                        // invalid-request response.
                        isRequestValid = ValidateRequestSecureHash(requestParameter, currCommunicationLog);
                    }
                }
                else
                {
                    responseParameter.Message = MwServerConstants.InvalidRequest;
                    responseParameter.Success = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from FillInternalRequest or the hash check marks the request
                // invalid and exposes its message to the caller.
                responseParameter.Success = false;
                responseParameter.Message = ex.Message;
                isRequestValid = false;
            }
        }

        protected override void Execute(T requestParameter, R responseParameter)
        {
            if (isRequestValid)
            {
                var bankGroups = GroupCategoryCodeRelationDbHelper.GetBankGroupsWithCategoryCodes((long)requestParameter.BankId);

                // A null result counts as success with no GroupCodes, while an empty list gives
                // success with an empty GroupCodes list.
                if (bankGroups == null)
                {
                    responseParameter.Success = true;
                    responseParameter.Message = "Empty Records";
                }
                else
                {
                    responseParameter.GroupCodes = new List<GroupCodes>();

                    // The rows hold one entry per group and category pair. This reduces them to
                    // one entry per distinct pair of group id and group name, so a group id stored
                    // with two names would give two entries.
                    var activeGroups = bankGroups.OrderBy(x => x.GroupId)
                                                 .Select(y => new { groupId = y.GroupId, groupName = y.GroupName })
                                                 .Distinct().ToList();

                    foreach (var item in activeGroups)
                    {
                        // Category codes are matched by GroupId alone. Example: rows (1,A,10),
                        // (1,A,11) and (2,B,10) give group 1 with codes 10 and 11, and group 2
                        // with code 10.
                        var categoryCodes = bankGroups.Where(x => x.GroupId == item.groupId)
                                                              .Select(x => new MerchantCategoryCode()
                                                              {
                                                                  Id = x.CategoryCodeId,
                                                                  CatName = x.CategoryCodeName
                                                              }).ToList();

                        responseParameter.GroupCodes.Add(new GroupCodes()
                        {
                            GroupId = item.groupId,
                            GroupName = item.groupName,
                            CategoryCodes = categoryCodes
                        });


                    }

                    responseParameter.Success = true;
                }
            }
            else
            {
                responseParameter.Success = false;
                responseParameter.Message = MwServerConstants.InvalidRequest;
            }
        }

        #region Validations
        /// <summary>
        /// Hashes the request's DateTimeLocalTrxn and BankId with the bank's configured secret key
        /// and compares the result with the SecureHash sent. Any failure, including a missing key,
        /// is logged and returns false instead of throwing.
        /// </summary>
        private bool ValidateRequestSecureHash(T request, long communicationLogId)
        {
            try
            {
                var dicParameters = new Dictionary<string, string>();
                // The insertion order does not matter, because ComposeData sorts the keys before
                // joining them.
                dicParameters.Add("DateTimeLocalTrxn", request.DateTimeLocalTrxn);
                dicParameters.Add(MwServerConstants.BankId, request.BankId.ToString());
                var strData = ComposeData(dicParameters);
                string generatedSecureHash;
                string bankSecretKey;
                try
                {
                    bankSecretKey = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BankSecretKey, request.BankId);
                    generatedSecureHash = SecureHash.GenerateSecureHash(strData, bankSecretKey);
                }
                catch (Exception ex)
                {
                    LogManager.LogException(ex, communicationLogId);
                    throw new SOLRANEXSystemException(MwServerConstants.SecureHashError);
                }
                // The comparison is exact and case-sensitive.
                if (request.SecureHash != generatedSecureHash)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, communicationLogId);
                return false;
            }
        }

        /// <summary>
        /// Sorts the keys ascending and joins them as key=value pairs separated by '&amp;'.
        /// Example: {b: 2, a: 1} gives "a=1&amp;b=2". A null dictionary gives an empty string.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
                return string.Empty;
            string strData = string.Empty;
            requestParameters = requestParameters
                 .OrderBy(pair => pair.Key)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var paramItem in requestParameters)
            {
                strData = strData + string.Format("{0}={1}&", paramItem.Key, paramItem.Value);
            }
            return strData.Trim('&');
        }

        /// <summary>
        /// SecureHash is required only when hashing is enabled, while BankId is always required.
        /// The names of missing fields are joined into one error that is logged with id 0, and the
        /// method returns false.
        /// </summary>
        private bool ValidateRequiredFields(T requestParameter)
        {
            try
            {
                var missingFields = string.Empty;

                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    if (string.IsNullOrWhiteSpace(requestParameter.SecureHash)) { missingFields = missingFields + "," + MwServerConstants.SecureHash; }
                }

                if (requestParameter.BankId == null) { missingFields = missingFields + "," + MwServerConstants.BankId; }

                // The trim removes the leading comma, turning ",SecureHash,BankId" into
                // "SecureHash,BankId".
                if (!string.IsNullOrWhiteSpace(missingFields)) { missingFields = missingFields.Trim(','); throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, missingFields)); }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, 0);
                return false;
            }
        }


        #endregion
    }
}
