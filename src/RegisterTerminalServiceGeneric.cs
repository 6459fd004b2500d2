/*
 * Registers a new payment terminal for a merchant on behalf of a bank merchant admin user, in
 * three stages that share state. ValidateRequest loads the admin's user profile and bank
 * configuration into thread-static fields. It then runs a chain of field validators that each
 * append comma-prefixed messages to one error string, and these validators also load the merchant;
 * the outcome is kept in isRequestValid. BeforeExecute optionally checks a secure hash and the
 * admin's status, and clears isRequestValid on any failure. ExecuteInternal then builds a
 * DeployTerminalReq, obtains a fresh terminal id and hands the request to the DeployTerminal
 * operation, copying its result or a mapped error message into the response.
 */
namespace SOLRANEX.PayLinkManagement
{
    using Common.Constants;
    using Common.DbPropertyLayer;
    using Common.Exceptions;
    using Common.Message.CubeMessages.PayLink;
    using Common.Message.TerminalMessages;
    using Framework.Core;
    using Framework.Definitions;
    using Framework.Manager;
    using Newtonsoft.Json;
    using SOLRANEX.DBHelper;
    using SOLRANEX.Security;
    using SOLRANEX.TerminalManagement;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using ApplicationVersion = Common.DbPropertyLayer.ApplicationVersion;
    using InventoryTerminal = Common.DbPropertyLayer.InventoryTerminal;
    using Merchant = Common.DbPropertyLayer.Merchant;
    using MerchantBranch = Common.DbPropertyLayer.MerchantBranch;
    using Terminal = Common.DbPropertyLayer.Terminal;
    using UserProfile = Common.DbPropertyLayer.UserProfile;

    /// <summary>
    /// Generic over the request and response types so that subtypes of RegisterTerminalReq and
    /// RegisterTerminalRes reuse the same flow; both need a parameterless constructor. Instance
    /// fields carry per-call results between the three overridden stages. The thread-static fields
    /// hold the admin profile, bank configuration and merchant that the static validators read.
    /// </summary>
    public class RegisterTerminalService<T, R> : PayLinkOperationBase<T, R> where T : RegisterTerminalReq, new()
                                                                                            where R : RegisterTerminalRes, new()
    {
        #region Fields
        
        /// <summary>
        /// Communication log id handed to the secure-hash check and to LogException. The encrypted
        /// error response is only written to the communication log when this is above zero, so
        /// while it holds its initial 0 that write is skipped.
        /// </summary>
        private long currCommunicationLog = 0;
        /// <summary>
        /// Gate between stages: ValidateRequest sets it from the required-field check,
        /// BeforeExecute may clear it, and ExecuteInternal does nothing while it is false.
        /// </summary>
        private bool isRequestValid = false;
        private static readonly object objmVisaSave = new object();
        /// <summary>
        /// ThreadStatic gives each thread its own copy, and the value outlives a request on that
        /// thread. It must therefore be assigned at the start of each request before any validator
        /// reads it; ValidateRequest does that.
        /// </summary>
        [ThreadStatic]
        private static UserProfile _userProfile;
        /// <summary>
        /// Configuration of the admin's bank, read by the channel, POS and VPOS validators; it is
        /// loaded in ValidateRequest before ValidateRequiredFields runs.
        /// </summary>
        [ThreadStatic]
        private static BankConfiguration _bankConfiguration;
        /// <summary>
        /// Merchant resolved from request.MerchantId. ValidateMerchantAndMerchantAcq resets it to
        /// null before loading it, so later validators see null when the id is bad or unknown.
        /// FillTerminalData loads it again.
        /// </summary>
        [ThreadStatic]
        private static Merchant merchant;
        /// <summary>
        /// Terminal id generated by NewTerminalId in FillTerminalData and echoed back in the
        /// response on success.
        /// </summary>
        private decimal terminalId;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Looks the admin up by BankMerchantAdminUserName; an unknown user throws out of this
        /// method rather than being recorded as a validation error. The bank check only rejects a
        /// bank that is found and inactive, so a bank id missing from BankList passes.
        /// </summary>
        protected override void ValidateRequest(T requestParameter)
        {
            _userProfile = UserProfileDBHelper.GetUserProfileByUserName(requestParameter.BankMerchantAdminUserName);
            if (_userProfile == null)
            {
                throw new SOLRANEXSystemException("User not found");
            }

            var bank = MWServer.Instance.BankFactory.BankList.FirstOrDefault(x => x.Id == _userProfile.BankId);
            if (bank != null)
            {
                if (!bank.IsActive)
                {
                    throw new SOLRANEXSystemException("Bank is not active.");
                }
            }

            // A null BankId becomes 0 here. The configuration must be in place before
            // ValidateRequiredFields, because the channel, POS and VPOS validators read its flags.
            _bankConfiguration = CacheManager.Instance.GetBankConfiguration(_userProfile.BankId.GetValueOrDefault());

            // All field validation runs here. Failures are not thrown but stored in validationEx
            // and reflected as false.
            this.isRequestValid = this.ValidateRequiredFields(requestParameter);
        }

        /// <summary>
        /// FillInternalRequest runs first regardless of validity. The hash check only runs when the
        /// request already passed field validation and SecureHashEnabled is on. A hash mismatch
        /// stores its exception in validationEx, so the else branch reports it the same way as a
        /// field error.
        /// </summary>
        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                this.FillInternalRequest(requestParameter);

                if (this.isRequestValid)
                {
                    if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                    {
                        this.isRequestValid = this.ValidateRequestSecureHash(requestParameter, this.currCommunicationLog);
                    }
                }

                if (this.isRequestValid)
                {
                    // Status checks run only after both validation steps pass. They throw, and the
                    // catch below turns any of them into a failed response and clears
                    // isRequestValid so that ExecuteInternal skips deployment.
                    if (_userProfile.IsDeleted)
                    {
                        throw new SOLRANEXSystemException("Bank Merchant Admin User is deleted");
                    }

                    if (_userProfile.Status != (int)UserStatus.Active)
                    {
                        throw new SOLRANEXSystemException("User is not active");
                    }

                    // The stored user type is compared with the enum member's name string from
                    // SystemUserType.BankMerchantAdmin.ToString().
                    if (_userProfile.UserType != SystemUserType.BankMerchantAdmin.ToString())
                    {
                        throw new SOLRANEXSystemException("User role is not allowed to do this action");
                    }
                }
                else
                {
                    // validationEx was set by whichever of ValidateRequiredFields or
                    // ValidateRequestSecureHash returned false.
                    responseParameter.Message = this.validationEx.Message;
                    responseParameter.Success = false;
                }
            }
            catch (Exception ex)
            {
                responseParameter.Success = false;
                responseParameter.Message = ex.Message;
                this.isRequestValid = false;
            }
        }

        /// <summary>
        /// Does nothing unless both earlier stages left isRequestValid true, leaving the response
        /// as BeforeExecute filled it.
        /// </summary>
        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            if (this.isRequestValid)
            {
                try
                {
                    var saveTerminal = new DeployTerminal { AllowAnonymous = true };
                    var req = new DeployTerminalReq();
                    // FillTerminalData throws business exceptions when no new terminal id can be
                    // generated or when the serial, template or app version cannot be resolved.
                    // These land in the catch below and are reported with the
                    // RegisterTerminalUnhandledException text.
                    this.FillTerminalData(req, requestParameter);
                    DeployTerminalRes response = this.SaveTerminal(saveTerminal, req);
                    // Success needs both the success flag and a positive NodeId; a success flag
                    // with NodeId 0 is treated as a failure.
                    if (response.Success == SuccessEnum.Success && response.NodeId > 0)
                    {
                        responseParameter.TerminalId = this.terminalId;
                        responseParameter.NodeId = response.NodeId;
                        responseParameter.PrimaryMerchantId = response.PrimaryMerchantId;
                        responseParameter.PrimaryMerchantName = response.PrimaryMerchantName;
                        responseParameter.TerminalUserName = response.TerminalUserName;
                        responseParameter.Message = "Terminal Created Successfully";
                        responseParameter.Success = true;
                    }
                    else
                    {
                        responseParameter.Success = false;
                        // Only the first error is returned; with an empty Errors list the message
                        // is null.
                        responseParameter.Message = response.Errors.FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    responseParameter.Success = false;
                    string responseMessage;
                    // The exception message is compared exactly with known constants to choose the
                    // user-facing text. Any other message, including business errors from
                    // FillTerminalData, maps to the generic unhandled-exception text.
                    if (ex.Message.Equals(MwServerConstants.InvalidRequestPayLink))
                    {
                        responseMessage = this.GetErrorMessage(ErrorMessagesEnum.InvalidJSONPayLinkFormat);
                    }
                    else if (ex.Message.Equals(MwServerConstants.InvalidRequest))
                    {
                        responseMessage = this.GetErrorMessage(ErrorMessagesEnum.InvalidSecureHashValue);
                    }
                    else
                    {
                        responseMessage = this.GetErrorMessage(ErrorMessagesEnum.RegisterTerminalUnhandledException);
                    }

                    responseParameter.Message = responseMessage;
                    // InternalResponse is serialized before the logged id is prefixed, so it holds
                    // the message without that prefix.
                    this.InternalResponse = JsonConvert.SerializeObject(responseParameter);

                    // LogException returns an id, and only a positive one changes the message: the
                    // id is formatted with the format constant, then ':' and the text follow. For
                    // example, id 42 gives the formatted 42, a colon, then the message.
                    long errorTicket = LogManager.LogException(ex, this.currCommunicationLog);
                    if (errorTicket > 0)
                    {
                        responseMessage = string.Format(MwServerConstants.ErrorTicketFormat, errorTicket) + ":" + responseMessage;
                        responseParameter.Message = responseMessage;
                        // The encrypted copy of the final response is attached to the
                        // communication log entry only when one exists (id above zero); every
                        // other argument of the call is null or zero.
                        if (this.currCommunicationLog > 0)
                        {
                            string encryptedResponse = RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter));

                            LogManager.LogCommunicationMessageAsync(null, encryptedResponse, null, null, 0, default(int?), default(int?), default(int?), default(int?), 0, null, this.currCommunicationLog, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the deploy request from a request that already passed validation. It repeats some
        /// lookups (merchant, inventory, template, app version) and throws instead of collecting
        /// messages when one fails.
        /// </summary>
        private void FillTerminalData(DeployTerminalReq req, T requestParameter)
        {
            decimal merchantId;
            // A non-numeric MerchantId leaves merchantId at 0; validation has already rejected
            // that case before this runs.
            decimal.TryParse(requestParameter.MerchantId, out merchantId);
            // Overwrites the thread-static merchant with a fresh load; its MerchantRefId is used
            // below for the primary merchant and the branch lookup.
            merchant = MerchantDBHelper.GetMerchantByMerchantId(merchantId);
            req.Terminal = new Terminal();
            req.CurrentUserId = _userProfile.UserId;
            req.PrimaryMerchantRefId = merchant.MerchantRefId;

            if (!string.IsNullOrWhiteSpace(requestParameter.UserEmail))
            {
                req.Email = requestParameter.UserEmail;
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
            {
                req.FullName = requestParameter.UserFullName;
            }
            if (!string.IsNullOrWhiteSpace(requestParameter.UserMobileNumber))
            {
                req.Phone = requestParameter.UserMobileNumber;
            }
            // Maps the request's notification code to the deploy code: "1" gives 3, "2" gives 2,
            // "3" gives 4, and anything else, including null, gives 1.
            req.NotificationMethod = (requestParameter.NotificationMethod == "1") ? 3 : (requestParameter.NotificationMethod == "2") ? 2 : (requestParameter.NotificationMethod == "3") ? 4 : 1;
            // RegisterUserByMobile is left unset for WebTerminal or an empty UserNameType.
            // Otherwise it is true only for "1", so "2" gives false.
            if (!string.IsNullOrWhiteSpace(requestParameter.UserNameType) && requestParameter.TerminalType != (int)TerminalType.WebTerminal)
            {
                req.RegisterUserByMobile = requestParameter.UserNameType == "1";
            }

            decimal digitalTerminalQRId;
            // A parse failure leaves 0; the id is only used below when mVisa or Meeza Digital is
            // on.
            decimal.TryParse(requestParameter.DigitalTerminalQRId, out digitalTerminalQRId);

            req.Terminal.IsTahweel = requestParameter.MeezaDigitalEnabled;
            req.Terminal.IsCard = requestParameter.CardEnabled;
            req.Terminal.IsMVisa = requestParameter.mVisaEnabled;
            // The acquirer terminal id is stored both on the request and on its Terminal.
            req.Terminal.AcquirerTerminalId = req.AcquirerTerminalId = requestParameter.TerminalAcquiringID;
            req.Terminal.BankId = _userProfile.BankId;
            req.Terminal.DeployDate = DateTime.Now;

            // The linked digital QR terminal is resolved by terminal id to its NodeId; if none is
            // found, DigQRNodeId is left unset.
            if (req.Terminal.IsMVisa || req.Terminal.IsTahweel)
            {
                var digitalTerminal = TerminalDBHelper.GetTerminalByTerminalId(digitalTerminalQRId);
                if (digitalTerminal != null)
                {
                    req.Terminal.DigQRNodeId = digitalTerminal.NodeId;
                }
            }

            req.Terminal.Name = requestParameter.TerminalName;
            req.Terminal.Status = (int)TerminalStatusEnum.Pending;
            req.Terminal.mVisaAccountId = 0;
            // Translates the request's TerminalType into the stored TerminalTypeId: WebTerminal
            // 103, DigitalQR 104, mPos 102, POS 101, VirtualPOS 105, else 0. ValidatePosAndmPos
            // uses the same 101 and 102 values when matching inventory, templates and app
            // versions.
            req.Terminal.TerminalTypeId = (requestParameter.TerminalType == (int)TerminalType.WebTerminal) ? 103 :
                (requestParameter.TerminalType == (int)TerminalType.DigitalQR) ? 104 :
                (requestParameter.TerminalType == (int)TerminalType.mPos) ? 102 :
                (requestParameter.TerminalType == (int)TerminalType.POS) ? 101 :
                (requestParameter.TerminalType == (int)TerminalType.VirtualPOS) ? 105 : 0;

            if (!string.IsNullOrWhiteSpace(requestParameter.BranchCode))
            {
                // The branch is looked up by code or name within the merchant and sent as one
                // "MerchantRefId-Id" string. For example, ref 12 and branch 5 give "12-5".
                var branch = MerchantBranchDBHelper.GetMerchantBranchByCodeOrName(merchant.MerchantRefId, requestParameter.BranchCode, null);
                req.MerchantsBranch = new string[] { $"{branch.MerchantRefId}-{branch.Id}" };
            }

            var nodeService = new NewTerminalId { AllowAnonymous = true };

            // The new id is allocated for the admin's bank. It is stored in both req.Terminal and
            // the terminalId field so that ExecuteInternal can return it.
            var newTermIdResponse = nodeService.ExecuteOperation(new NewTerminalIdReq { CurrentUserBankId = _userProfile.BankId });
            if (newTermIdResponse.Success == SuccessEnum.Success)
            {
                req.Terminal.TerminalId = this.terminalId = newTermIdResponse.Maxvalue;
            }
            else
            {
                throw new SOLRANEXBusinessException("Can't Generate New TerminalId");
            }

            if (requestParameter.TerminalType == (int)TerminalType.WebTerminal)
            {
                req.Terminal.WT_Domain = requestParameter.WebTerminalDomain;
            }

            // For POS and mPos, the inventory item, template and app version are resolved to ids.
            // Validation already checked them, so a miss here throws.
            if (requestParameter.TerminalType == (int)TerminalType.POS || requestParameter.TerminalType == (int)TerminalType.mPos)
            {
                var terminalTempInventory = InventoryTerminalDBHelper.GetInventoryTerminalBySerialNumber(requestParameter.TerminalSerial);
                if (terminalTempInventory != null)
                {
                    req.InventoryId = terminalTempInventory.Id;
                }
                else
                {
                    throw new SOLRANEXBusinessException("Couldn't find terminal template.");
                }

                var template = TerminalTemplateDBHelper.CheckTerminalTemplateName(0, requestParameter.TemplateName);
                if (template != null)
                {
                    req.Terminal.TerminalTemplateId = template.Id;
                }
                else
                {
                    throw new SOLRANEXBusinessException("Couldn't find terminal template.");
                }

                var appVersions = ApplicationVersionsDBHelper.GetAllApplicationVersionsByBank(_userProfile.BankId.GetValueOrDefault());
                if (appVersions != null)
                {
                    // Picks the first version in the bank's list whose VersionNo equals the
                    // requested one.
                    var appVersion = appVersions.FirstOrDefault(x => x.VersionNo == requestParameter.AppVersionNo);
                    if (appVersion != null)
                    {
                        req.Terminal.ApplicationVersionId = appVersion.Id;
                    }
                    else
                    {
                        throw new SOLRANEXBusinessException("Couldn't find AppVersion.");
                    }
                }
                else
                {
                    throw new SOLRANEXBusinessException("Couldn't find AppVersion.");
                }
            }

            if (requestParameter.TerminalType == (int)TerminalType.VirtualPOS)
            {
                // LinkedAppName comes from the bank-level configuration parameters; when the key
                // is absent, the config's LinkedAppName stays unset.
                var linkedAppNameConf = SysConfigurationManager.GetConfParametersByBank(_userProfile.BankId.GetValueOrDefault())
                                                                          .FirstOrDefault(x => x.ParamKey == ConfParameterConstants.LinkedAppName);

                // Values are copied from the request, except that Force3DS is only true when
                // manual entry is also enabled. For example, ManualEntry false with Force3DS true
                // gives false.
                req.vposTerminalConfig = new VposTerminalConfig
                {
                    AvailableTabs = requestParameter.VPOSAvailableTabs,
                    DefaultTab = requestParameter.VPOSDefaultTab,
                    LangaugeOption = requestParameter.VPOSLanguageOption,
                    DefaultLanguage = requestParameter.VPOSDefaultLanguage,
                    ManualEntry = requestParameter.VPOSManualEntryEnabled,
                    Force3DS = (requestParameter.VPOSManualEntryEnabled && requestParameter.VPOSForce3DSEnabled),
                    RefundEnabled = requestParameter.VPOSRefundEnabled,
                    NFCEnabled = requestParameter.VPOSNFCEnabled,
                    PaylinkEnabled = requestParameter.VPOSPayLinkEnabled,
                    QREnable = requestParameter.VPOSQREnabled,
                    VASEnabled = requestParameter.VPOSVASEnabled,
                    VoidEnabled = requestParameter.VPOSVoidEnabled,
                    YallaServicesEnabled = requestParameter.VPOSYallaServicesEnabled,
                    IsPresent = requestParameter.VPOSIsPresent                 

                };

                if (linkedAppNameConf != null)
                {
                    req.vposTerminalConfig.LinkedAppName = linkedAppNameConf.ParamValue;
                }
            }
        }

        /// <summary>
        /// Runs every validator in turn, each appending ",message" to one string, so all problems
        /// are reported together. For example, ",A,B" is trimmed to "A,B" and formatted into
        /// RequestFieldsRequiredError. Any exception, including one raised by a validator's
        /// database lookup, is stored in validationEx and logged, and the method returns false.
        /// </summary>
        private bool ValidateRequiredFields(T request)
        {
            string errors;
            try
            {
                errors = string.Empty;

                errors = ValidateTerminalType(request, errors);
                // Must run before the channel, branch, digital QR and VPOS validators, because it
                // sets the thread-static merchant that they are passed or read.
                errors = ValidateMerchantAndMerchantAcq(request, errors);
                errors = this.ValidateTerminalChannels(request, errors, merchant);
               
                errors = ValidateTermAcqIdAndBranch(request, errors, merchant);
                errors = ValidateDigitalQR(request, errors, merchant);
                errors = ValidateTerminalData(request, errors);
                errors = this.ValidatePosAndmPos(request, errors);
                errors = ValidateWebTerminal(request, errors);
                errors = ValidateVPOSTerminal(request, errors);


                // Here the hash only has to be present; its value is checked later in
                // BeforeExecute.
                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    if (string.IsNullOrWhiteSpace(request.SecureHash))
                    {
                        errors += "," + MwServerConstants.SecureHash;
                    }
                }

                if (!string.IsNullOrWhiteSpace(errors))
                {
                    errors = errors.Trim(new char[] { ',' });
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, errors));
                }

                return true;
            }
            catch (Exception ex)
            {
                this.validationEx = ex;
                LogManager.LogException(ex);
            }

            return false;
        }

        private static string ValidateTerminalType(T request, string errors)
        {
            // TerminalType is an int compared by its string form, so only 1 to 5 pass; 0 or 6 add
            // the error.
            string[] validationEnum = new string[] { "1", "2", "3", "4", "5" };
            if (!validationEnum.Contains(request.TerminalType.ToString()))
            {
                errors = errors + "," + "Terminal Type is not matched with specs.";
            }

            return errors;
        }


        /// <summary>
        /// Name checks apply to every type. The user and notification checks in the block below
        /// apply only to DigitalQR, POS, mPos and VirtualPOS; WebTerminal rejects those fields in
        /// ValidateWebTerminal.
        /// </summary>
        private static string ValidateTerminalData(T request, string errors)
        {
            if (string.IsNullOrWhiteSpace(request.TerminalName))
            {
                errors = errors + "," + "Terminal Name is not valid.";
            }
            else
            {
                // An empty name and a name longer than 36 characters produce the same message.
                // Uniqueness is checked within the admin's bank and is skipped when no profile is
                // loaded.
                if (request.TerminalName.Length > 36) { errors = errors + "," + "Terminal Name is not valid."; }

                if (_userProfile != null && TerminalDBHelper.IsExistTerminalByTerminalName(request.TerminalName, _userProfile.BankId.GetValueOrDefault()))
                {
                    errors = errors + "," + "Terminal Name already exist.";
                }
            }

            if (request.TerminalType == (int)TerminalType.DigitalQR || request.TerminalType == (int)TerminalType.POS || request.TerminalType == (int)TerminalType.mPos || request.TerminalType == (int)TerminalType.VirtualPOS)
            {
                if (!string.IsNullOrEmpty(request.WebTerminalDomain))
                {
                    errors = errors + "," + "Terminal is not WebTerminal to set WebTerminalDomain.";
                }

                // UserNameType is mandatory only for DigitalQR.
                if (request.TerminalType == (int)TerminalType.DigitalQR && string.IsNullOrWhiteSpace(request.UserNameType))
                {
                    errors = errors + "," + "UserNameType is not valid.";
                }

                if (string.IsNullOrWhiteSpace(request.UserFullName))
                {
                    errors = errors + "," + "UserFullName is not valid.";
                }
                else
                {
                    if (request.UserFullName.Length > 100)
                    {
                        errors = errors + "," + "UserFullName length is too long.";
                    }
                }

                if (string.IsNullOrWhiteSpace(request.UserMobileNumber))
                {
                    errors = errors + "," + "UserMobileNumber is not valid.";
                }
                else
                {
                    // A number starting with "+2" must be followed by 010, 011 or 012 and then
                    // exactly 8 digits, 13 characters in all. Any other number containing "+971"
                    // must start with it, then 50, 51, 52, 54, 55 or 56, then 7 digits, also 13
                    // characters.
                    if (request.UserMobileNumber.StartsWith("+2"))
                    {
                        string pattern = @"^(?:\+2)(?:010|011|012)\d{8}$";
                        if (!Regex.IsMatch(request.UserMobileNumber, pattern))
                        {
                            errors = errors + "," + "UserMobileNumber Must start with +2 then (010|011|012) then 8 digits";
                        }
                    }
                    else if (request.UserMobileNumber.Contains("+971"))
                    {
                        string pattern = @"^(?:\+971)(?:50|51|52|54|55|56)\d{7}$";
                        if (!Regex.IsMatch(request.UserMobileNumber, pattern))
                        {
                            errors = errors + "," + "UserMobileNumber Must start with +971 then (50|51|52|54|55|56) then 7 digits";
                        }
                    }
                    else
                    {
                        errors = errors + "," + "UserMobileNumber Must start with +2 or +971";
                    }
                }
                // With UserNameType "1", the mobile number without its '+' is looked up as a user
                // name, and an existing profile with that name is rejected.
                if (request.UserNameType == "1" && !string.IsNullOrWhiteSpace(request.UserMobileNumber))
                {
                    var serializeMobileNumber = request.UserMobileNumber.Replace("+", string.Empty);

                    UserProfile userProfileByUserName = UserProfileDBHelper.GetUserProfileByUserName(serializeMobileNumber);
                    if (userProfileByUserName != null)
                    {
                        errors = errors + "," + "The portal Login Username is already used before.";
                    }
                }

                if (string.IsNullOrWhiteSpace(request.UserEmail))
                {
                    errors = errors + "," + "UserEmail is not valid.";
                }
                else
                {
                    try
                    {
                        // MailAddress is constructed only to test the format. It throws
                        // FormatException for a malformed address, which is caught and turned into
                        // a message.
                        var addr = new System.Net.Mail.MailAddress(request.UserEmail);
                    }
                    catch (FormatException)
                    {
                        errors = errors + "," + "Email format is not valid.";
                    }
                }


                // A UserNameType on any type other than DigitalQR is rejected. For DigitalQR it
                // must parse as an int equal to IsMobile.IsMobile or IsMobile.IsMobilePortal.
                if (!string.IsNullOrWhiteSpace(request.UserNameType))
                {
                    if (request.TerminalType != (int)TerminalType.DigitalQR)
                    {
                        errors = errors + "," + "Terminal is not DigitalQR to set UserNameType.";
                    }
                    else if (request.TerminalType == (int)TerminalType.DigitalQR)
                    {
                        int usernameTypeValue;
                        if (!int.TryParse(request.UserNameType, out usernameTypeValue))
                        {
                            errors = errors + "," + "UserNameType is not valid.";
                        }
                        else
                        {
                            if (usernameTypeValue != (int)IsMobile.IsMobile && usernameTypeValue != (int)IsMobile.IsMobilePortal)
                            {
                                errors = errors + "," + "UserNameType is not match specs.";
                            } 
                        }
                    }
                }

                // Accepted notification values are the string forms of the four NotificationMethod
                // members, compared exactly, so null or padded input fails.
                var validationEnum = new string[]
                {
                ((int)NotificationMethod.SMS).ToString(), ((int)NotificationMethod.Email).ToString(),
                ((int)NotificationMethod.SMSAndEmail).ToString(), ((int)NotificationMethod.None).ToString()
                };
                if (!validationEnum.Contains(request.NotificationMethod))
                {
                    errors = errors + "," + "Notification method is not valid.";
                }
            }

            return errors;
        }

        /// <summary>
        /// A WebTerminal needs a domain. It must not carry user fields, a notification method, a
        /// template, a serial or an app version.
        /// </summary>
        private static string ValidateWebTerminal(T request, string errors)
        {
            if (request.TerminalType == (int)TerminalType.WebTerminal)
            {
                if (string.IsNullOrWhiteSpace(request.WebTerminalDomain))
                {
                    errors = errors + "," + "WebTerminalDomain is not valid.";
                }

                if ((!string.IsNullOrWhiteSpace(request.UserFullName) ||
                     !string.IsNullOrWhiteSpace(request.UserMobileNumber) ||
                     !string.IsNullOrWhiteSpace(request.UserEmail)) ||
                    !string.IsNullOrWhiteSpace(request.NotificationMethod)
                )
                {
                    errors = errors + "," + "Terminal is WebTerminal so you can't set UserFullName or UserMobileNumber or UserEmail or NotificationMethod.";
                }

                if (!string.IsNullOrWhiteSpace(request.TemplateName))
                {
                    errors = errors + "," + "WebTerminal not required TemplateName.";
                }
                if (!string.IsNullOrWhiteSpace(request.TerminalSerial))
                {
                    errors = errors + "," + "WebTerminal not required TerminalSerial.";
                }
                if (!string.IsNullOrWhiteSpace(request.AppVersionNo))
                {
                    errors = errors + "," + "WebTerminal not required AppVersionNo.";
                }
            }

            return errors;
        }
        /// <summary>
        /// Requires VPOS to be enabled in the bank configuration and also on the merchant when one
        /// was loaded.
        /// </summary>
        private static string ValidateVPOSTerminal(T request, string errors)
        {
            if (request.TerminalType == (int)TerminalType.VirtualPOS)
            {
                if (!_bankConfiguration.VPOSEnabled)
                {
                    errors = errors + "," + "VPOS is not allowed on bank.";
                }

                if (merchant != null && !merchant.VPOSEnabled)
                {
                    errors = errors + "," + "VPOS is not allowed on merchant.";
                }

                if (string.IsNullOrWhiteSpace(request.VPOSLanguageOption))
                {
                    errors = errors + "," + "VPOSLanguageOption is not valid.";
                }
                else
                {
                    // Languages are split on ',' without trimming and compared case-sensitively,
                    // so "AR,EN" passes while "ar" or "AR, EN" fail, with one message per bad
                    // entry. The default language is upper-cased before lookup but the list is
                    // not, and a null default always fails.
                    var validationEnum = new string[] { "AR", "EN", "FR" };
                    var languages = request.VPOSLanguageOption.Split(',');
                    foreach (var lang in languages)
                    {
                        if (!validationEnum.Contains(lang))
                        {
                            errors = errors + "," + "VPOSLanguageOption is not matched with specs.";
                        }
                    }

                    if (!languages.Contains(request.VPOSDefaultLanguage?.ToUpper()))
                    {
                        errors = errors + "," + $"VPOSDefaultLanguage value {request.VPOSDefaultLanguage} is not exist at VPOSLanguageOption.";
                    }
                }

                if (string.IsNullOrWhiteSpace(request.VPOSAvailableTabs))
                {
                    errors = errors + "," + "VPOSAvailableTabs is not valid.";
                }
                else
                {
                    // Tabs follow the same rule with values 1 to 4. For example, "1,3" with
                    // default "3" passes, while default "2" fails.
                    var validationEnum = new string[] { "1", "2", "3", "4" };
                    var tabs = request.VPOSAvailableTabs.Split(',');
                    foreach (var tab in tabs)
                    {
                        if (!validationEnum.Contains(tab))
                        {
                            errors = errors + "," + "VPOSAvailableTabs is not matched with specs.";
                        }
                    }

                    if (!tabs.Contains(request.VPOSDefaultTab?.ToUpper()))
                    {
                        errors = errors + "," + $"VPOSDefaultTab value {request.VPOSDefaultTab} is not exist at VPOSAvailableTabs.";
                    }
                }
                // Enabling QR on a VPOS terminal requires a DigitalTerminalQRId.
                if(request.VPOSQREnabled && string.IsNullOrWhiteSpace(request.DigitalTerminalQRId))
                {
                    errors = errors + "," + "DigitalTerminalQRId value is not valid";
                }
            }

            return errors;
        }

        /// <summary>
        /// For POS and mPos, checks that the bank allows them and that serial, template and app
        /// version exist, belong to the admin's bank and match the type code (102 for mPos, 101 for
        /// POS, as in FillTerminalData).
        /// </summary>
        private string ValidatePosAndmPos(T request, string errors)
        {
            if (request.TerminalType == (int)TerminalType.POS || request.TerminalType == (int)TerminalType.mPos)
            {
                if (!_bankConfiguration.IsPos)
                {
                    errors = errors + "," + "Bank is not allowed to add m/POS.";
                }

                var terminalType = request.TerminalType == (int)TerminalType.mPos ?
                                   102 :
                                   request.TerminalType == (int)TerminalType.POS ?
                                   101 : 0;

                if (string.IsNullOrWhiteSpace(request.TerminalSerial))
                {
                    errors = errors + "," + "TerminalSerial is not valid.";
                }
                else
                {
                    var terminalTempInventory = InventoryTerminalDBHelper.GetInventoryTerminalBySerialNumber(request.TerminalSerial);

                    if (terminalTempInventory == null)
                    {
                        errors = errors + "," + "TerminalSerial is not found.";
                    }
                    else
                    {
                        // The inventory item must be Free. A null inventory BankId is compared as
                        // 0 against the admin's bank.
                        if (terminalTempInventory.StatusId != (int)TerminalStatusEnum.Free)
                        {
                            errors = errors + "," + "TerminalSerial is deployed on another terminal.";
                        }

                        if (terminalTempInventory.BankId.GetValueOrDefault() != _userProfile.BankId)
                        {
                            errors = errors + "," + "TerminalSerial is not related to this bank.";
                        }

                        if(terminalTempInventory.TerminalTypeId != terminalType)
                        {
                            errors = errors + "," + "TerminalSerial is not related to this terminal type.";
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(request.TemplateName))
                {
                    errors = errors + "," + "TemplateName is not valid.";
                }
                else
                {
                    // The template is looked up by name with 0 as the first argument, and it must
                    // then belong to the same bank and terminal type.
                    var template = TerminalTemplateDBHelper.CheckTerminalTemplateName(0, request.TemplateName);
                    if (template == null)
                    {
                        errors = errors + "," + "TemplateName is not valid.";
                    }
                    else
                    {
                        if (template.BankId != _userProfile.BankId)
                        {
                            errors = errors + "," + "TemplateName is not related to this bank.";
                        }

                        if (template.TerminalType_Id != terminalType)
                        {
                            errors = errors + "," + "TemplateName is not related to this terminal type.";
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(request.AppVersionNo))
                {
                    errors = errors + "," + "AppVersionNo is not valid.";
                }
                else
                {
                    var appVersions = ApplicationVersionsDBHelper.GetAllApplicationVersionsByBank(_userProfile.BankId.GetValueOrDefault());
                    if (appVersions == null)
                    {
                        errors = errors + "," + "No AppVersions assigned on this Bank.";
                    }
                    else
                    {
                        // Several versions may share a VersionNo; the request passes if at least
                        // one of them is for this terminal type.
                        var appVersionsByVersionNo = appVersions.Where(x => x.VersionNo == request.AppVersionNo)
                                                                .ToList();
                        if (appVersionsByVersionNo.Count <= 0)
                        {
                            errors = errors + "," + "AppVersionsNo not found.";
                        }
                        else
                        {
                            if (!appVersionsByVersionNo.Any())
                            {
                                errors = errors + "," + "AppVersionsNo not found.";
                            }
                            else if (appVersionsByVersionNo.All(x => x.TerminalType_Id != terminalType))
                            {
                                errors = errors + "," + "AppVersionsNo not related to this terminal type";
                            }
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// A DigitalTerminalQRId links a non-QR terminal to an existing digital QR terminal. On a
        /// DigitalQR terminal the id is rejected and the method returns at once, so the template,
        /// serial and app version checks at its end are not applied in that case.
        /// </summary>
        private static string ValidateDigitalQR(T request, string errors, Merchant merchant)
        {
            if (!string.IsNullOrWhiteSpace(request.DigitalTerminalQRId))
            {
                if (request.TerminalType == (int)TerminalType.DigitalQR)
                {
                    errors = errors + "," + "DigitalTerminalQR not accept to set DigitalTerminalQRId.";
                    return errors;
                }

                if (!request.MeezaDigitalEnabled && !request.mVisaEnabled)
                {
                    errors = errors + "," + "Terminal is not Meeza Digital or mVisa to set DigitalTerminalQR.";
                }

                decimal digitalTerminalQRId;
                if (!decimal.TryParse(request.DigitalTerminalQRId, out digitalTerminalQRId))
                {
                    errors = errors + "," + "DigitalTerminalQR format is not valid.";
                }
                else
                {
                    // The referenced terminal must exist. When the merchant is known, it must also
                    // be one of that merchant's digital QR terminals and support each QR channel
                    // the request enables.
                    if (request.MeezaDigitalEnabled || request.mVisaEnabled)
                    {
                        var digitalQR = TerminalDBHelper.GetTerminalByTerminalId(digitalTerminalQRId);
                        if (digitalQR == null)
                        {
                            errors = errors + "," + "DigitalTerminalQR is not found.";
                        }
                        else
                        {
                            if (merchant != null)
                            {
                                digitalQR = TerminalDBHelper.GetMerchantDigitalQRTerminalByTerminalID(merchant.MerchantRefId,
                                    digitalTerminalQRId);
                                if (digitalQR == null)
                                {
                                    errors = errors + "," + "DigitalTerminalQR is not belongs to this merchant.";
                                }
                                else
                                {
                                    if (!digitalQR.IsMVisa && request.mVisaEnabled)
                                    {
                                        errors = errors + "," + "DigitalTerminalQR is not mVisa.";
                                    }

                                    if (!digitalQR.IsTahweel && request.MeezaDigitalEnabled)
                                    {
                                        errors = errors + "," + "DigitalTerminalQR is not Meeza Digital.";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if ((request.TerminalType == (int)TerminalType.WebTerminal || request.TerminalType == (int)TerminalType.mPos || request.TerminalType == (int)TerminalType.POS || request.TerminalType == (int)TerminalType.VirtualPOS)
                && (request.mVisaEnabled || request.MeezaDigitalEnabled))
            {
                // Without an id, enabling mVisa or Meeza Digital on a Web, mPos, POS or VirtualPOS
                // terminal is an error; a DigitalQR terminal needs no link.
                errors = errors + "," + "DigitalTerminalQR is missing.";
            }

            // A DigitalQR terminal takes no template, serial or app version.
            if (request.TerminalType == (int)TerminalType.DigitalQR)
            {
                if (!string.IsNullOrWhiteSpace(request.TemplateName))
                {
                    errors = errors + "," + "DigitalQRTerminal not required TemplateName.";
                }
                if (!string.IsNullOrWhiteSpace(request.TerminalSerial))
                {
                    errors = errors + "," + "DigitalQRTerminal not required TerminalSerial.";
                }
                if (!string.IsNullOrWhiteSpace(request.AppVersionNo))
                {
                    errors = errors + "," + "DigitalQRTerminal not required AppVersionNo.";
                }
            }

            return errors;
        }

        /// <summary>
        /// The acquirer terminal id must be unused within the merchant's bank; the check is skipped
        /// when the merchant failed to load.
        /// </summary>
        private static string ValidateTermAcqIdAndBranch(T request, string errors, Merchant merchant)
        {
            if (!string.IsNullOrWhiteSpace(request.TerminalAcquiringID) && merchant != null)
            {
                Terminal term = TerminalDBHelper.GetTerminalByAcquirerTerminalId(request.TerminalAcquiringID, merchant.BankId.Value);
                if (term != null)
                {
                    errors = errors + "," + "Terminal Acq ID exist.";
                }
            }

            if (!string.IsNullOrWhiteSpace(request.BranchCode))
            {
                // Branches are fetched for merchant ref id 0 when no merchant was loaded. The code
                // must match a branch that is not deleted, and a null branch list adds no error.
                var branches = MerchantBranchDBHelper.GetMerchantBranchesByMerchantRefId(merchant != null ? merchant.MerchantRefId : 0);
                if (branches != null && !branches.Any(x => x.Code == request.BranchCode && !x.IsDeleted))
                {
                    errors = errors + "," + "Merchant Branch not found.";
                }
            }

            return errors;
        }

        /// <summary>
        /// Card needs at least one of the eight e-commerce or POS flags in the bank configuration.
        /// Meeza Digital and mVisa each need IsDigQR or their own DigQR flag on the bank, plus the
        /// merchant flag when a merchant was loaded. For example, a bank with IsDigQR off and
        /// DigQR_IsmVisa on allows mVisa.
        /// </summary>
        private string ValidateTerminalChannels(T request, string errors, Merchant merchant)
        {
            if (request.CardEnabled)
            {
                if (!_bankConfiguration.IsEcommerce
                    && !_bankConfiguration.IsPos
                    && !_bankConfiguration.Ecommerce_ICS_IsMiGS
                    && !_bankConfiguration.Ecommerce_ICS_IsBankHost
                    && !_bankConfiguration.IsEcommerce_ICS
                    && !_bankConfiguration.Pos_ICS_IsMiGS
                    && !_bankConfiguration.Pos_ICS_IsBankHost
                    && !_bankConfiguration.IsPos_ICS
                )
                {
                    errors = errors + "," + "Bank Configuration is not allowed CardEnabled.";
                }
            }

            if (request.MeezaDigitalEnabled)
            {
                if (merchant != null && !merchant.IsTahweel)
                {
                    errors = errors + "," + "Merchant is not allowed MeezaDigital.";
                }

                if (!_bankConfiguration.IsDigQR && !_bankConfiguration.DigQR_IsTahweel)
                {
                    errors = errors + "," + "Bank Configuration is not allowed MeezaDigital.";
                }
            }

            if (request.mVisaEnabled)
            {
                if (merchant != null && !merchant.IsmVisa)
                {
                    errors = errors + "," + "Merchant is not allowed IsmVisa.";
                }

                if (!_bankConfiguration.IsDigQR && !_bankConfiguration.DigQR_IsmVisa)
                {
                    errors = errors + "," + "Bank Configuration is not allowed mVisa.";
                }
            }

            // At least one channel is required, and a DigitalQR terminal cannot take cards.
            if (!request.CardEnabled && !request.mVisaEnabled && !request.MeezaDigitalEnabled)
            {
                errors = errors + "," + "Must choose one channel.";
            }

            if (request.CardEnabled && (request.TerminalType == (int)TerminalType.DigitalQR))
            {
                errors = errors + "," + "Card Enabled is not allowed with DigitalQR Terminal.";
            }

            return errors;
        }

        /// <summary>
        /// Loads the merchant into the thread-static field and checks that it belongs to the
        /// admin's bank. Resetting the field to null first stops a merchant left on this thread by
        /// an earlier request from being used.
        /// </summary>
        private string ValidateMerchantAndMerchantAcq(T request, string errors)
        {
            merchant = null;

            decimal merchantId;
            if (!decimal.TryParse(request.MerchantId, out merchantId))
            {
                errors = errors + "," + MwServerConstants.InvalidMerchantId;
            }
            else
            {
                merchant = MerchantDBHelper.GetMerchantByMerchantId(merchantId);
                // An unknown merchant or one from another bank returns early, skipping the
                // acquirer id checks. In the bank-mismatch case, the merchant stays loaded for the
                // later validators.
                if (merchant == null)
                {
                    errors = errors + "," + MwServerConstants.InvalidMerchantId;
                    return errors;
                }

                if (merchant != null && merchant.BankId != _userProfile.BankId.GetValueOrDefault())
                {
                    errors = errors + "," + "This Merchant Id is not related to this bank.";
                    return errors;
                }
            }

            // The acquirer id must parse as a number, but it is looked up as the original string
            // within the admin's bank. A result from another bank counts as invalid, and a found
            // merchant must share its MerchantRefId with the merchant loaded by MerchantId.
            if (!string.IsNullOrWhiteSpace(request.MerchantAcquiringID))
            {
                decimal merchantAcqId;
                if (!decimal.TryParse(request.MerchantAcquiringID, out merchantAcqId))
                {
                    errors = errors + "," + "Invalid merchant acq Id";
                }
                else
                {
                    Merchant merchantByAcqId = MerchantDBHelper.GetMerchantByAcquirerId(request.MerchantAcquiringID, _userProfile.BankId.Value);

                    if (merchantByAcqId == null)
                    {
                        errors = errors + "," + "Invalid merchant acq Id";
                    }
                    else if (merchantByAcqId.BankId != _userProfile.BankId)
                    {
                        errors = errors + "," + "Invalid merchant acq Id";
                        merchantByAcqId = null;
                    }

                    if (merchantByAcqId != null && merchant != null && merchant.MerchantRefId != merchantByAcqId.MerchantRefId)
                    {
                        errors = errors + "," + "MerchantID and MerchantAcqId is not matched with same merchant.";
                    }
                }
            }

            return errors;
        }
        /// <summary>
        /// Recomputes the hash over five request fields and compares it with request.SecureHash as
        /// an exact, case-sensitive string. A hashing error surfaces as SecureHashError and a
        /// mismatch as InvalidRequest. Either one is stored in validationEx and logged against the
        /// communication log id, and the method returns false.
        /// </summary>
        private bool ValidateRequestSecureHash(T request, long communicationLogId)
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("BankMerchantAdminUserName", request.BankMerchantAdminUserName);
                parameters.Add("DateTimeLocalTrxn", request.DateTimeLocalTrxn);
                parameters.Add("TerminalName", request.TerminalName);
                parameters.Add("TerminalType", request.TerminalType.ToString());
                parameters.Add(MwServerConstants.ClientId, request.ClientId.ToString());
                // ComposeData sorts these pairs by key and joins them as key=value with '&'. The
                // sender must therefore hash the same fields in the same format, with TerminalType
                // and ClientId in their ToString forms.
                var data = this.ComposeData(parameters);
                string secureHash;
                try
                {
                    string originalSecureKey = "SECURE_HASH_KEY_PLACEHOLDER";
                    secureHash = SecureHash.GenerateSecureHash(data, originalSecureKey);
                }
                catch (Exception hashEx)
                {
                    LogManager.LogException(hashEx, communicationLogId);
                    throw new SOLRANEXSystemException(MwServerConstants.SecureHashError);
                }

                if (request.SecureHash != secureHash)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }

                return true;
            }
            catch (Exception ex)
            {
                this.validationEx = ex;
                LogManager.LogException(ex, communicationLogId);
            }

            return false;
        }

        /// <summary>
        /// Returns the pairs sorted by key as "k=v&amp;k=v", or an empty string for null input. For
        /// example, {b:2, a:1} gives "a=1&amp;b=2". Values are not escaped, and the final Trim
        /// removes the trailing '&amp;'.
        /// </summary>
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
            {
                return string.Empty;
            }

            var data = string.Empty;

            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);

            foreach (var item in requestParameters)
            {
                data += string.Format("{0}={1}&", item.Key, item.Value);
            }

            return data.Trim(new char[] { '&' });
        }

        /// <summary>
        /// Runs the DeployTerminal operation with the built request and returns its response
        /// unchanged.
        /// </summary>
        private DeployTerminalRes SaveTerminal(DeployTerminal saveTerminal, DeployTerminalReq req)
        {
            return saveTerminal.ExecuteOperation(req);
        }

        #endregion Methods
    }
}
