/*
 * Registers a new merchant from an external request. ValidateRequest fixes the bank, reads that
 * bank's feature flags and runs the field checks. BeforeExecute can then check a secure hash and
 * the admin user, and ExecuteInternal builds a SaveMerchantReq through fixed fill steps and hands
 * it to SaveMerchant. These steps pass state to each other through instance fields, so
 * ValidateRequest must run first, and isRequestValid decides whether ExecuteInternal acts at all.
 * Errors are caught and turned into a failed response carrying a message.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Exceptions;
using Common.Message.CubeMessages;
using Common.Message.CubeMessages.PayLink;
using Common.Message.MerchantMessages;
using Framework.Core;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.MerchantManagement;
using SOLRANEX.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyberSourceAccount = Common.DbPropertyLayer.CyberSourceAccount;

namespace SOLRANEX.PayLinkManagement
{

    /// <summary>
    /// T and R only need to derive from RegisterMerchantReq and RegisterMerchantRes and have a
    /// parameterless constructor. Because the fields below hold per-request state, one instance
    /// serves one request at a time.
    /// </summary>
    public class RegisterMerchantService<T, R> : PayLinkOperationBase<T, R>
        where T : RegisterMerchantReq, new()
        where R : RegisterMerchantRes, new()
    {
        /// <summary>
        /// SettlementAccountType values that the code accepts. Without a GroupId, validation
        /// rejects any other value.
        /// </summary>
        private const int NormalSettlementAccount = 1;
        private const int SvaSettlementAccount = 4;

        /// <summary>
        /// Passed to exception logging as the communication log id. A value of zero skips the
        /// encrypted response log in ExecuteInternal.
        /// </summary>
        protected long currCommunicationLog = 0;
        /// <summary>
        /// Set by ValidateRequest and cleared by BeforeExecute on any error. When it is false,
        /// ExecuteInternal does nothing.
        /// </summary>
        protected bool isRequestValid = false;
        /// <summary>
        /// Loaded in ValidateRequest only when no MerchantId is sent. BeforeExecute reuses it, and
        /// MerchantData copies its UserId into CurrentUserId.
        /// </summary>
        protected UserProfile userProfile = null;
        /// <summary>
        /// Set by ValidateMerchantData when a non-aggregator request names an AggregatorId above
        /// zero. MerchantData and mVisa link to it through MerchantRefId.
        /// </summary>
        protected Merchant aggMerchant = null;
        /// <summary>
        /// Set by ValidateMerchantData when a non-aggregator request names a ParentMerchantId above
        /// zero. It is stored as MerchantParentId.
        /// </summary>
        protected Merchant parentMerchant = null;

        private BankConfiguration bankConfiguration;
        private decimal merchantId;
        /// <summary>
        /// These flags come from bankConfiguration in ValidateRequest. The validators use them to
        /// reject MasterCard gateways, mVisa and PayLink when the bank does not allow them.
        /// </summary>
        private bool isAllowMasterCard;
        private bool isAllowmVisa;
        private bool isAllowPayLink;
        private bool isAllowEcommerce_NPS;
        /// <summary>
        /// SaveMerchant gets the inverse of this as IsPipeline, so true saves directly and false
        /// sends the merchant through approval.
        /// </summary>
        private bool IsRegisterMerchantWithoutApprovalPipeline;
        /// <summary>
        /// The stored merchant looked up by the request's MerchantId. BeforeExecute loads it when
        /// ValidateRequest did not.
        /// </summary>
        private Merchant merchant;
        /// <summary>
        /// Loaded in ExecuteInternal when GroupId is set. When present, its values override the
        /// request's in MerchantData, OtherServices, CyberSource and MomoPayAccount.
        /// </summary>
        private GroupCategoryCodeAccounts groupCategoryCodeAccount = null;

        public RegisterMerchantService()
            : base()
        {
        }

        /// <summary>
        /// A static lock object, so mVisa account allocation is serialized across every instance in
        /// the process, not just within one request.
        /// </summary>
        private static readonly object objmVisaSave = new object();

        //Overriding base methods
        protected override void ValidateRequest(T requestParameter)
        {
            // When MerchantId is given, the bank comes from the stored merchant and replaces the
            // request's BankId. A non-numeric MerchantId makes Convert.ToDecimal throw out of this
            // method.
            if (!string.IsNullOrWhiteSpace(requestParameter.MerchantId))
            {
                merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);
                if (merchant != null)
                {
                    requestParameter.BankId = merchant.BankId.GetValueOrDefault();
                }
            }
            else
            {
                userProfile = UserProfileDBHelper.GetUserProfileByUserName(requestParameter.BankMerchantAdminUserName);
                if (userProfile == null)
                {
                    throw new SOLRANEXSystemException("User not found");
                }
                // The profile's bank wins over the one sent. A profile with no bank sets BankId to
                // 0.
                if (userProfile.BankId != requestParameter.BankId)
                {
                    requestParameter.BankId = userProfile.BankId.GetValueOrDefault();
                }
            }

            BankCommunicator bank =
                MWServer.Instance.BankFactory.BankList.FirstOrDefault(x => x.Id == requestParameter.BankId);

            // A bank id not found in the list passes this check; only a known, inactive bank is
            // rejected.
            if (bank != null && !bank.IsActive)
            {
                throw new SOLRANEXSystemException("Bank is not active.");
            }
            bankConfiguration = CacheManager.Instance.GetBankConfiguration(requestParameter.BankId);
            isAllowMasterCard = bankConfiguration.Ecommerce_ICS_IsMiGS || bankConfiguration.Pos_ICS_IsMiGS;
            // mVisa needs all three: the bank's mVisa flag, digital QR turned on, and a non-empty
            // mVisa BIN.
            isAllowmVisa = bankConfiguration.DigQR_IsmVisa && bankConfiguration.IsDigQR && !string.IsNullOrEmpty(bankConfiguration.mVisaBin);
            isAllowPayLink = bankConfiguration.IsEcommerce;
            IsRegisterMerchantWithoutApprovalPipeline = bankConfiguration.IsRegisterMerchantWithoutApprovalPipeline;

            // This runs last because the validators read the flags set just above.
            isRequestValid = ValidateRequiredFields(requestParameter);
        }

        protected override void BeforeExecute(T requestParameter, R responseParameter)
        {
            try
            {
                base.FillInternalRequest(requestParameter);
                // validationEx was set by ValidateRequiredFields when it returned false.
                responseParameter.Message = isRequestValid ? null : validationEx.Message;
                if (isRequestValid)
                {
                    // With secure hashing turned off, a valid request goes on to ExecuteInternal
                    // with no hash check and no admin-user checks.
                    if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                    {
                        if (merchant == null)
                            merchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);

                        // MoMoPay merchants take a separate path. The merchant's MomoPay account
                        // must be a master account and the bank must match, and the hash is then
                        // checked by the base class. The user-profile checks of the other branch
                        // are not applied here.
                        if (merchant != null && merchant.IsMoMoPay && merchant.MomoPayAccountId.HasValue)
                        {
                            var requestMerchant = MerchantDBHelper.GetMerchantByMerchantId(Convert.ToDecimal(requestParameter.MerchantId), false);
                            if (requestMerchant != null && requestMerchant.IsMoMoPay && requestMerchant.MomoPayAccountId.HasValue)
                            {
                                var currentMomoPayAccount = MomoPayAccountDbHelper.GetMomoPayAccount(requestMerchant.MomoPayAccountId.Value);
                                if (currentMomoPayAccount != null && currentMomoPayAccount.IsMaster)
                                {
                                    if (requestMerchant.BankId.GetValueOrDefault() != requestParameter.BankId)
                                    {
                                        throw new SOLRANEXSystemException("Invalid Bank Id");
                                    }
                                    base.ValidateRequestSecureHash(
                                        requestParameter,
                                        requestParameter.SecureHash,
                                        CurrCommunicationLog,
                                        null);
                                }
                                else
                                {
                                    throw new SOLRANEXSystemException("Invalid Merchant MomoPay Account");
                                }
                            }
                        }
                        else
                        {
                            // Without MoMoPay, the hash is checked over the four fields assembled
                            // in ValidateRequestSecureHash. The admin user must then exist, not be
                            // deleted, be active, and be of type BankMerchantAdmin.
                            isRequestValid =
                                ValidateRequestSecureHash(requestParameter, currCommunicationLog);
                            if (isRequestValid)
                            {
                                userProfile = userProfile ?? UserProfileDBHelper.GetUserProfileByUserName(requestParameter.BankMerchantAdminUserName);
                                if (userProfile == null)
                                {
                                    throw new SOLRANEXSystemException("User not found");
                                }
                                if (userProfile.IsDeleted)
                                {
                                    throw new SOLRANEXSystemException("Bank Merchant Admin User is deleted");
                                }
                                if (userProfile.Status != (int)UserProfileStatus.Active)
                                {
                                    throw new SOLRANEXSystemException("User is not active");
                                }
                                if (userProfile.UserType != SystemUserType.BankMerchantAdmin.ToString())
                                {
                                    throw new SOLRANEXSystemException("User role is not allowed to do this action");
                                }
                            }
                            else
                            {
                                // The hash mismatch leaves validationEx set, and its message goes
                                // back to the caller.
                                responseParameter.Message = validationEx.Message;
                                responseParameter.Success = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a database lookup failure, becomes a failed
                // response. It also clears isRequestValid so that ExecuteInternal is skipped.
                responseParameter.Success = false;
                responseParameter.Message = ex.Message;
                isRequestValid = false;
            }
        }

        protected override void ExecuteInternal(T requestParameter, R responseParameter)
        {
            if (isRequestValid)
            {
                try
                {
                    if (requestParameter.GroupId != null)
                    {
                        // The group is looked up by both GroupId and bank, so a group from another
                        // bank is not found. A missing group throws InvalidGroupId, which the
                        // catch below reports as an internal error.
                        groupCategoryCodeAccount = GroupCategoryCodeAccountsDbHelper.GetGroupCategoryCodeAccounts(requestParameter.GroupId.Value, requestParameter.BankId);
                        if (groupCategoryCodeAccount == null)
                        {
                            throw new Exception(MwServerConstants.InvalidGroupId);
                        }
                    }

                    // This must come after the group lookup, because several fill steps read
                    // groupCategoryCodeAccount.
                    var merchantReq = FillMerchantData(requestParameter);

                    IBaseOperation<SaveMerchantReq, SaveMerchantRes> registerMerchantService = new SOLRANEX.MerchantManagement.SaveMerchant()
                    {
                        AllowAnonymous = true,
                        IsPipeline = !IsRegisterMerchantWithoutApprovalPipeline,
                        IsAllowPipeline = true
                    };
                    var response = registerMerchantService.ExecuteOperation(merchantReq);
                    // On success, merchantId is the id that MerchantData got from
                    // GetNewMerchantId.
                    if (response.Success == Framework.Definitions.SuccessEnum.Success)
                    {
                        responseParameter.Success = true;
                        responseParameter.MerchantId = merchantId.ToString();
                        if (response.WebTerminalTerminalId > 0)
                        {
                            // The value is written with no decimal places.
                            responseParameter.TerminalId = 
                                response.WebTerminalTerminalId.ToString("0");
                        }

                        // A PipelineId above zero means the merchant is waiting for approval
                        // rather than saved directly.
                        if (response.PipelineId > 0)
                        {
                            responseParameter.Message = "Merchant Request Sent to Approval Pipeline Successfully, Status: Waiting";
                            responseParameter.ApprovalPipelineId = response.PipelineId.GetValueOrDefault().ToString();
                        }

                        // If the request's merchant carries a MerchantSecureKey after the save, it
                        // is returned decrypted.
                        if (!string.IsNullOrWhiteSpace(merchantReq.Merchant.MerchantSecureKey))
                        {
                            responseParameter.DecryptedMerchantSecureKey = RC4DataEncryption.DecryptData(merchantReq.Merchant.MerchantSecureKey);
                        }
                    }
                    else
                    {
                        responseParameter.Success = false;
                        // Only the first error from SaveMerchant is returned; if the list is
                        // empty, Message is null.
                        responseParameter.Message = response.Errors.FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    responseParameter.Success = false;
                    var msg = string.Empty;
                    // Only two exact messages get specific texts. Any other exception, such as
                    // InvalidGroupId or a missing MPGS master host, gets INTERNAL_ERROR.
                    if (ex.Message.Equals(MwServerConstants.InvalidRequestPayLink))
                    {
                        msg = GetErrorMessage(ErrorMessagesEnum.INVALID_PAYLINK_REQUEST);
                    }
                    else if (ex.Message.Equals(MwServerConstants.InvalidRequest))
                    {
                        msg = GetErrorMessage(ErrorMessagesEnum.INVALID_REQUEST_USER_NOT_ALLOWED);
                    }
                    else
                    {
                        msg = GetErrorMessage(ErrorMessagesEnum.INTERNAL_ERROR);
                    }

                    responseParameter.Message = msg;
                    // InternalResponse is captured before the ticket prefix is added, so it holds
                    // the message without the log id.
                    InternalResponse = JsonConvert.SerializeObject(responseParameter);
                    var logId = LogManager.LogException(ex, currCommunicationLog);
                    if (logId > 0)
                    {
                        // When the exception was logged, the message is prefixed with the log id
                        // formatted through ErrorTicketFormat, and then a colon.
                        msg = string.Format(MwServerConstants.ErrorTicketFormat, logId) + ":" + msg;
                        responseParameter.Message = msg;
                        if (this.currCommunicationLog > 0)
                        {
                            // The encrypted response is logged only when a communication log id
                            // exists.
                            var encryptedResponse = RC5DataEncryption.EncryptData(JsonConvert.SerializeObject(responseParameter));
                            LogManager.LogCommunicationMessageAsync(null, encryptedResponse, null, null, 0,
                                null, null, null, null, 0, null, currCommunicationLog, null);
                        }
                    }
                }
            }
        }
        private SaveMerchantReq FillMerchantData(T requestParameter)
        {
            // The order of these steps matters. MerchantData must run first, since it sets
            // merchantId and may set SettCurrency, which SettlementAccount keeps. CyberSource runs
            // before MiGS, and both write Merchant.IsAuthCapture, so when both are enabled MiGS
            // wins if MiGSEnableAuthCapture has a value. MomoPayAccount runs last and can turn
            // IsMoMoPay back on. mVisa writes to the database during filling, so an exception in a
            // later step leaves its account already saved.
            var merchantReq =
                new SaveMerchantReq
                {
                    Merchant = new Merchant(),
                    MerchantSettlementData = new MerchantSettlement(),
                    MerchantMDRExpTemplate = new List<MerchantMDRExpTemplate>()
                };
            MerchantData(requestParameter, merchantReq);
            SettlementAccount(requestParameter, merchantReq);
            SaleLimits(requestParameter, merchantReq);
            mVisa(requestParameter, merchantReq);
            CyberSource(requestParameter, merchantReq);
            MiGS(requestParameter, merchantReq);
            MPGS(requestParameter, merchantReq);
            EPG(requestParameter, merchantReq);
            UPG(requestParameter, merchantReq);
            OtherServices(requestParameter, merchantReq);
            MomoPayAccount(requestParameter, merchantReq);

            return merchantReq;
        }
        private void MomoPayAccount(T requestParameter, SaveMerchantReq merchantReq)
        {
            // MoMoPay is turned on by the request or by the group. For example, if
            // MoMoPayMobileNumber is blank and the group enables MoMoPay, the contact person's
            // mobile is used.
            if (requestParameter.IsMoMoPay || (groupCategoryCodeAccount != null && groupCategoryCodeAccount.MomopayEnable))
            {
                merchantReq.MomoPayAccount = new MomoPayAccount();
                merchantReq.Merchant.IsMoMoPay = true;
                merchantReq.MomoPayAccount.MomoPayMobileNumber = string.IsNullOrWhiteSpace(requestParameter.MoMoPayMobileNumber) ? requestParameter.ContactPersonMobile : requestParameter.MoMoPayMobileNumber;
            }
        }
        private void MPGS(T requestParameter, SaveMerchantReq merchantReq)
        {
            // ValidateMPGS has already rejected blank values for these fields, so Trim receives
            // non-null strings.
            if (requestParameter.MPGSEnabled)
            {
                merchantReq.Merchant.IsMPGS = requestParameter.MPGSEnabled;
                if (requestParameter.MPGSEnableAuthCapture.HasValue)
                {
                    merchantReq.Merchant.IsAuthCaptureMPGS = requestParameter.MPGSEnableAuthCapture.Value;
                }
                // Each bank needs an MPGS master host. Without one, the registration fails with an
                // internal error.
                var bankHost = BankHostsDBHelper.GetBankHostMaster((long)BankHostTypes.MPGS, requestParameter.BankId);
                if (bankHost == null)
                {
                    throw new SOLRANEXSystemException("Couldn't found MPGS Master");
                }
                merchantReq.MerchantMPGSAccount = new List<MPGSAccountVM>()
                {
                    new MPGSAccountVM()
                    {
                        MerchantName = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MPGSMerchantName.Trim())),
                        Password = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MPGSPassword.Trim())),
                        URL = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MPGSURL.Trim())),
                        UserName = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MPGSUserName.Trim())),
                        BankHostId = bankHost.Id.GetValueOrDefault(),
                        BankId = requestParameter.BankId
                    }
                };
            }
        }
        private void EPG(T requestParameter, SaveMerchantReq merchantReq)
        {
            if (requestParameter.EPGEnabled)
            {
                // Only the EPG password is encrypted; the customer and user name are stored as
                // sent.
                merchantReq.Merchant.IsEPG = requestParameter.EPGEnabled;
                if (requestParameter.EPGEnableAuthCapture.HasValue)
                {
                    merchantReq.Merchant.IsAuthCaptureEPG = requestParameter.EPGEnableAuthCapture.Value;
                }
                merchantReq.EPGAccount = new EPGAccount()
                {
                    Customer = GetStringSafe(requestParameter.EPGCustomer),
                    UserName = GetStringSafe(requestParameter.EPGUserName),
                    Password = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.EPGPassword.Trim())),
                };
            }
        }
        private void MiGS(T requestParameter, SaveMerchantReq merchantReq)
        {
            // These share Merchant.IsAuthCapture with CyberSource. Only the AMA user is trimmed;
            // the other values are encrypted exactly as sent.
            if (requestParameter.MiGSEnabled)
            {
                merchantReq.Merchant.IsMIGS = requestParameter.MiGSEnabled;
                if (requestParameter.MiGSEnableAuthCapture.HasValue)
                {
                    merchantReq.Merchant.IsAuthCapture = requestParameter.MiGSEnableAuthCapture.Value;
                }
                var bankHost = BankHostsDBHelper.GetBankHostMaster((long)BankHostTypes.MiGS, requestParameter.BankId);
                if (bankHost == null)
                {
                    throw new SOLRANEXSystemException("Couldn't found MiGS Master");
                }
                merchantReq.MerchantMiGSAccount = new List<MiGSAccountVM>()
                {
                    new MiGSAccountVM()
                    {
                        AMAUser = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MiGSAMAUser.Trim())),
                        AMAAccessCode = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MiGSAMAAccessCode)),
                        AMAMerchantId = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MiGSAMAMerchantID)),
                        AMAPassword =  RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MiGSAMAPassword)),
                        AMASecretHashKey = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.MiGSAMASecretHashKey)),
                        BankHostId = bankHost.Id.GetValueOrDefault(),
                        BankId = requestParameter.BankId,
                        IsDeleted = false
                    }
                };
            }
        }
        private void CyberSource(T requestParameter, SaveMerchantReq merchantReq)
        {
            // When the request enables CyberSource, it supplies its own credentials, which are
            // encrypted here, and OrgUnitId is left empty.
            if (requestParameter.CyberSourceEnabled)
            {
                merchantReq.Merchant.IsCyberSource = requestParameter.CyberSourceEnabled;
                merchantReq.Merchant.IsAuthCapture = requestParameter.CyberSourceEnableAuthCapture;
                var bankHost = BankHostsDBHelper.GetBankHostMaster((int)BankHostTypes.CYBERSOURCE, requestParameter.BankId);
                if (bankHost == null)
                {
                    throw new SOLRANEXSystemException("Couldn't found CyberSource Master");
                }
                merchantReq.MerchantCyberSourceAccount = new List<CyberSourceAccountVM>()
                {
                    new CyberSourceAccountVM()
                    {
                        FingerPrintOrgId = GetStringSafe(requestParameter.CyberSourceFingerPrintOrgId),
                        KeyId = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.CyberSourceKeyId)),
                        MerchantId = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.CyberSourceMerchantId)),
                        OrgUnitId = string.Empty,
                        SamsungPayServiceId = GetStringSafe(requestParameter.CyberSourceSamsungPayServiceId),
                        SecretKey = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.CyberSourceSecretKey)),
                        BankHostId = bankHost.Id.GetValueOrDefault(),
                        BankId = requestParameter.BankId,
                        IsDeleted = false
                    }
                };
            }
            else if (groupCategoryCodeAccount != null && groupCategoryCodeAccount.CyberSourceAccountId.HasValue)
            {
                var bankHost = BankHostsDBHelper.GetBankHostMaster((int)BankHostTypes.CYBERSOURCE, requestParameter.BankId);
                if (bankHost == null)
                {
                    throw new SOLRANEXSystemException("Couldn't found CyberSource Master");
                }

                var masterCyberSourceAccount = CyberSourceAccountDBHelper.GetCyberSourceAccount(groupCategoryCodeAccount.CyberSourceAccountId.Value);
                if (masterCyberSourceAccount != null)
                {
                    merchantReq.Merchant.IsCyberSource = true;
                    merchantReq.MerchantCyberSourceAccount = new List<CyberSourceAccountVM>()
                    {
                        new CyberSourceAccountVM()
                    {
                        FingerPrintOrgId = GetStringSafe(masterCyberSourceAccount.FingerPrintOrgId),
                        KeyId = GetStringSafe(masterCyberSourceAccount.KeyId),
                        MerchantId = GetStringSafe(masterCyberSourceAccount.MerchantId),
                        OrgUnitId = masterCyberSourceAccount.OrgUnitId,
                        SamsungPayServiceId = GetStringSafe(masterCyberSourceAccount.SamsungPayServiceId),
                        SecretKey = GetStringSafe(masterCyberSourceAccount.SecretKey),
                        BankHostId = bankHost.Id.GetValueOrDefault(),
                        BankId = requestParameter.BankId,
                        IsSubMerchant = !string.IsNullOrWhiteSpace(masterCyberSourceAccount.AggregatorId),
                        AggregatorId = masterCyberSourceAccount.AggregatorId
                    }
                    };
                }
            }
        }
        private void MerchantData(T requestParameter, SaveMerchantReq merchantReq)
        {
            var getNewMerchantService = new GetNewMerchantId
            {
                AllowAnonymous = true
            };
            // A fresh merchant id is drawn per bank. It is stored both on the request and in the
            // merchantId field for the response.
            var newMerchantId = getNewMerchantService.ExecuteOperation(new GetNewMerchantIdReq()
            {
                BankId = requestParameter.BankId
            });

            merchantReq.Merchant.MerchantId = merchantId = newMerchantId.MerchantId;
            merchantReq.Merchant.MerchantRefId = 0;
            merchantReq.Merchant.BankId = requestParameter.BankId;
            merchantReq.Merchant.MerchantName = GetStringSafe(requestParameter.MerchantName);
            merchantReq.Merchant.MerchantNameAr = GetStringSafe(requestParameter.MerchantNameAr);
            merchantReq.MerchantUserFullName = GetStringSafe(requestParameter.FullName);
            merchantReq.Merchant.CategoryCodeId = requestParameter.CategoryCodeId;
            // The country is taken from the chosen state, not from the request's CountryId.
            // ValidateMerchantData has already required the two to match.
            merchantReq.Merchant.CountryId = CacheManager.Instance.StateList.FirstOrDefault(x => x.Id == requestParameter.StateId)?.CountryId;
            merchantReq.Merchant.StateId = requestParameter.StateId;
            merchantReq.Merchant.Address1 = GetStringSafe(requestParameter.Address1);
            merchantReq.Merchant.Address2 = GetStringSafe(requestParameter.Address2);
            merchantReq.Merchant.ContactPersonPhone = requestParameter.ContactPersonMobile;
            merchantReq.Merchant.ContactPersonName = GetStringSafe(requestParameter.ContactPersonName);
            merchantReq.Merchant.CanRefund = requestParameter.MerchantUserCanRefund;
            // When IsRegisterUserByMobileNumber is false, the new merchant id becomes the login;
            // otherwise the contact mobile does.
            merchantReq.MerchantUserName = requestParameter.IsRegisterUserByMobileNumber == false ? merchantId.ToString() : requestParameter.ContactPersonMobile;
            merchantReq.MerchantUserEmail = requestParameter.Email;
            merchantReq.Merchant.IsAggregator = requestParameter.IsAggregator;
            // Aggregator and parent links are set only for non-aggregators, and they point at the
            // other merchant's MerchantRefId.
            if (!requestParameter.IsAggregator && aggMerchant != null)
            {
                merchantReq.Merchant.AggregatorId = aggMerchant.MerchantRefId;
            }
            if(!requestParameter.IsAggregator && parentMerchant != null)
            {
                merchantReq.Merchant.MerchantParentId = parentMerchant.MerchantRefId;
            }
            merchantReq.Merchant.AcquirerId = requestParameter.AcquirerMerchantId;
            merchantReq.Merchant.CommercialRegNo = requestParameter.CommercialRegistrationNo;
            merchantReq.MerchantNotificationMethod = (int)MerchantNotificationMethods.Email;
            merchantReq.CurrentUserBankId = requestParameter.BankId;
            if (userProfile != null) merchantReq.CurrentUserId = userProfile.UserId;
            merchantReq.Merchant.IsMoMoPay = requestParameter.IsMoMoPay;
            // The group's settings override the request's. For example, with request IsMoMoPay
            // true and group MomopayEnable false, IsMoMoPay becomes false here, then
            // MomoPayAccount turns it true again. NotifyURL can be replaced later by
            // OtherServices.
            if (groupCategoryCodeAccount != null)
            {
                if (groupCategoryCodeAccount.IsTokenized)
                {
                    merchantReq.Merchant.IsTokenized = groupCategoryCodeAccount.IsTokenized;
                    merchantReq.TokenizationAccount = new TokenizationAccount()
                    {
                        TokenizationType = groupCategoryCodeAccount.TokenizationType.GetValueOrDefault()
                    };
                }
                merchantReq.Merchant.IsMoMoPay = groupCategoryCodeAccount.MomopayEnable;
                merchantReq.Merchant.NotifyURL = groupCategoryCodeAccount.NotifyURL;
                merchantReq.MerchantSettlementData.SettCurrency = groupCategoryCodeAccount.SettlementCurrency.ToString();
            }
        }
        private void SettlementAccount(T requestParameter, SaveMerchantReq merchantReq)
        {
            // For type 1, the account number is stored (encrypted as SettBankAccNumber). For type
            // 4, IsSVAAccount is set along with MaxBalanceLimit. Any other value, possible only
            // with a GroupId, is stored as type 4 with IsSVAAccount false and no limit.
            merchantReq.Merchant.IsSVAAccount = requestParameter.SettlementAccountType == SvaSettlementAccount;
            merchantReq.MerchantSettlementData.SettlementAccountType = requestParameter.SettlementAccountType == NormalSettlementAccount ? NormalSettlementAccount : SvaSettlementAccount;
            merchantReq.MerchantSettlementData.SettBankAccName = requestParameter.SettlementAccountType == NormalSettlementAccount ? GetStringSafe(requestParameter.AccountNumber) : string.Empty;
            merchantReq.MerchantSettlementData.SettBankAccNumber = requestParameter.SettlementAccountType == NormalSettlementAccount ? RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.AccountNumber)) : string.Empty;
            // A currency already set from the group is kept.
            merchantReq.MerchantSettlementData.SettCurrency = merchantReq.MerchantSettlementData.SettCurrency ?? requestParameter.SettlementCurrency.ToString();
            if (requestParameter.SettlementAccountType == SvaSettlementAccount)
            {
                // ValidateMerchantData requires SVAMaxBalanceLimit for type 4, so it is not null
                // here.
                merchantReq.MaxBalanceLimit =
                    Convert.ToDecimal(requestParameter.SVAMaxBalanceLimit);
            }
        }
        private void SaleLimits(T requestParameter, SaveMerchantReq merchantReq)
        {
            // The limits are copied without any range checks in this class.
            merchantReq.MerchantTransactionLimit = new TransactionLimit();
            merchantReq.MerchantTransactionLimit.MinTxnAmount = requestParameter.MinTransactionAmount;
            merchantReq.MerchantTransactionLimit.DailyLimitAmount = requestParameter.DailyLimitAmount;
            merchantReq.MerchantTransactionLimit.MonthlyLimitAmount = requestParameter.MonthlyLimitAmount;
            merchantReq.MerchantTransactionLimit.MaxTxnCountDay = requestParameter.MaxTransactionCountPerDay;
            merchantReq.MerchantTransactionLimit.MaxTxnLimit = requestParameter.MaxTransactionAmount;
        }
        private void OtherServices(T requestParameter, SaveMerchantReq merchantReq)
        {
            merchantReq.Merchant.IsTerminalsActive = true;
            // A group sets InvoiceCloud, PayLink and 3-D Secure enforcement. Without a group,
            // PayLink also requires InvoiceCloud.
            if (groupCategoryCodeAccount != null)
            {
                merchantReq.Merchant.IsInvoiceCloud = groupCategoryCodeAccount.InvoiceCloudEnable;
                merchantReq.Merchant.IsPayLink = groupCategoryCodeAccount.PayLinkEnabled;
                merchantReq.Merchant.Enforce3DSecure = groupCategoryCodeAccount.EnForce3DS;
            }
            else
            {
                merchantReq.Merchant.IsInvoiceCloud = requestParameter.InvoiceCloudEnabled;
                merchantReq.Merchant.IsPayLink = requestParameter.InvoiceCloudEnabled && requestParameter.PayLinkEnabled;
                merchantReq.Merchant.Enforce3DSecure = requestParameter.Enforce3DSEnabled;
            }
            // These read the request's own flags even when a group is present. DeclineNot3DS needs
            // Enforce3DSEnabled, and a null DeclineNot3DSecureEnabled counts as false.
            merchantReq.Merchant.MerchantPayLinkUrl = requestParameter.InvoiceCloudEnabled && requestParameter.PayLinkEnabled ? GetStringSafe(requestParameter.MerchantPayLinkUrl) : string.Empty;
            merchantReq.Merchant.IsDeclineNot3DS = requestParameter.Enforce3DSEnabled && (requestParameter.DeclineNot3DSecureEnabled ?? false);
            merchantReq.Merchant.IsMerchantApp = requestParameter.MerchantAppEnabled;
            merchantReq.Merchant.YallaPay = requestParameter.YallaPayEnabled;
            merchantReq.Merchant.IsManualSettlement = requestParameter.ManualSettlementEnabled;
            merchantReq.Merchant.IsMobileSDK = requestParameter.MobileSDKEnabled;
            // The cloud notification URL replaces the group's NotifyURL set in MerchantData.
            if (requestParameter.CloudNotificationEnabled)
            {
                merchantReq.Merchant.NotifyURL = GetStringSafe(requestParameter.CloudNotificationURL);
                merchantReq.Merchant.NotifySecretKey = GetStringSafe(requestParameter.CloudNotificationSecretKey);
            }
            merchantReq.Merchant.TermsAndConditionsEnabled = requestParameter.InvoiceCloudEnabled && requestParameter.PayLinkEnabled && requestParameter.EnableTermsAndConditions ;
        }
        private void mVisa(T requestParameter, SaveMerchantReq merchantReq)
        {
            if (requestParameter.IsmVisaEnabled)
            {
                merchantReq.Merchant.IsSetmVisaBinRange = requestParameter.IsSetmVisaBinRange;
                // A new mVisa account is allocated under the shared lock. All three returned ids
                // must be present or registration fails. The account is then marked permanent and
                // as a merchant account, saved, and attached. If it cannot be reloaded, nothing is
                // attached and no error is raised.
                lock (objmVisaSave)
                {
                    var mVisaSaveService = new MVisaBinMerchant()
                    {
                        AllowAnonymous = true
                    };
                    var mVisaReq = new MVisaBinMerchantReq()
                    {
                        BankId = requestParameter.BankId,
                        IsSetmVisaBinRange = requestParameter.IsSetmVisaBinRange,
                        IsMerchant = true,
                    };
                    if (aggMerchant != null)
                    {
                        mVisaReq.AggregatorMerchantRefId = aggMerchant.MerchantRefId;
                    }
                    var response = mVisaSaveService.ExecuteOperation(mVisaReq);
                    if (!string.IsNullOrWhiteSpace(response.NewmVisaAccountId) && !string.IsNullOrWhiteSpace(response.NewMerchantAccountId) && response.NewId.HasValue)
                    {
                        var mVisaMerchantAccount = mVisaAccountDBHelper.GetmVisaAccount(response.NewId.Value);
                        if (mVisaMerchantAccount != null)
                        {
                            mVisaMerchantAccount.IsTemp = false;
                            mVisaMerchantAccount.IsMerchant = true;
                            mVisaAccountDBHelper.SavemVisaAccount(mVisaMerchantAccount);
                            merchantReq.MerchantmVisaAccount = mVisaMerchantAccount;
                            merchantReq.Merchant.mVisaAccountId = mVisaMerchantAccount.Id;
                        }
                    }
                    else
                    {
                        throw new SOLRANEXSystemException("Invalid mVisa Account");
                    }
                }
            }
        }
        private void UPG(T requestParameter, SaveMerchantReq merchantReq)
        {
            if (requestParameter.UPGEnabled)
            {
                merchantReq.Merchant.IsUPG = true;
                merchantReq.UPGAccountData = new UPGAccountData();
                // CreationDate uses local server time.
                merchantReq.UPGAccountData.CreationDate = DateTime.Now;
                merchantReq.UPGAccountData.UPGMerchantId = requestParameter.UPGMerchantId;
                merchantReq.UPGAccountData.WebTerminalId = GetStringSafe(requestParameter.UPGWebTerminalId);
                merchantReq.UPGAccountData.SecretKey = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.UPGSecretKey));
                merchantReq.UPGAccountData.SecureKeyForUPG = RC4DataEncryption.EncryptData(GetStringSafe(requestParameter.UPGSecureKey));

                // Digital QR fields are filled only when UPGDigitalQREnabled is true. The Meeza
                // fields are copied even when UPGMeezaDigitalEnabled is false.
                if (requestParameter.UPGDigitalQREnabled.HasValue && requestParameter.UPGDigitalQREnabled.Value)
                {
                    merchantReq.UPGAccountData.IsDigitalQR = requestParameter.UPGDigitalQREnabled.GetValueOrDefault();
                    merchantReq.UPGAccountData.IsmVisaEnabled = requestParameter.UPGmVisaEnabled;
                    merchantReq.UPGAccountData.IsMeezaDigitalEnabled = requestParameter.UPGMeezaDigitalEnabled;
                    merchantReq.UPGAccountData.DigitalQRTerminalId = GetStringSafe(requestParameter.UPGDigitalQRTerminalID);
                    merchantReq.UPGAccountData.MerchantIdTahweel = GetStringSafe(requestParameter.UPGMerchantIdMeezaDigital);
                }
            }
        }
        private bool ValidateRequiredFields(T request)
        {
            try
            {
                // Each validator appends ",message" for every problem. For example,
                // ",MerchantName,FullName" is trimmed to "MerchantName,FullName" and wrapped in
                // RequestFieldsRequiredError.
                string errors = string.Empty;
                errors = ValidateMerchantData(request, errors);
                errors = ValidateMiGS(request, errors);
                errors = ValidateMPGS(request, errors);
                errors = ValidateUPG(request, errors);
                errors = ValidateEPG(request, errors);
                errors = ValidateCyberSource(request, errors);
                errors = ValidatemVisa(request, errors);
                if (SysConfigurationManager.GetConfParamBool(ConfParameterConstants.SecureHashEnabled))
                {
                    if (string.IsNullOrWhiteSpace(request.SecureHash))
                    {
                        errors += "," + MwServerConstants.SecureHash;
                    }
                }
                //throw eror if validation messages not empty.
                if (!string.IsNullOrWhiteSpace(errors))
                {
                    errors = errors.Trim(new char[] { ',' });
                    throw new SOLRANEXSystemException(string.Format(MwServerConstants.RequestFieldsRequiredError, errors));
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception is kept in validationEx so that BeforeExecute can return its
                // message. A lookup failure inside the validators ends up here too.
                this.validationEx = ex;
                LogManager.LogException(ex);
            }
            return false;
        }
        private string ValidateMerchantData(T request, string errors)
        {
            if (string.IsNullOrWhiteSpace(request.BankMerchantAdminUserName))
            {
                errors = errors + "," + MwServerConstants.BankMerchantAdminUserName;
            }
            if (string.IsNullOrWhiteSpace(request.MerchantName))
            {
                errors = errors + "," + MwServerConstants.MerchantName;
            }
            if (string.IsNullOrWhiteSpace(request.FullName))
            {
                errors = errors + "," + MwServerConstants.FullName;
            }
            if (string.IsNullOrWhiteSpace(request.Address1))
            {
                errors = errors + "," + MwServerConstants.Address1;
            }
            if (string.IsNullOrWhiteSpace(request.ContactPersonMobile))
            {
                errors = errors + "," + MwServerConstants.MobileNumber;
            }
            else
            {
                // "+2" numbers must be +2, then 010, 011 or 012, then 8 digits, as in
                // "+201012345678". Numbers containing "+971" must match +971, a listed two-digit
                // prefix and 7 digits. Any other non-blank number is accepted as is.
                if (request.ContactPersonMobile.StartsWith("+2"))
                {
                    if (!Regex.IsMatch(request.ContactPersonMobile, @"^(?:\+2)(?:010|011|012)\d{8}$"))
                    {
                        errors += ",Mobile Number Must start with +2 then (010|011|012) then 8 digits";
                    }
                }
                else if (request.ContactPersonMobile.Contains("+971"))
                {
                    if (!Regex.IsMatch(request.ContactPersonMobile, @"^(?:\+971)(?:50|51|52|54|55|56)\d{7}$"))
                    {
                        errors += ",Mobile Number Must start with +971 then (50|51|52|54|55|56) then 7 digits";
                    }
                }
            }
            // Email is required only when no group is given.
            if (!request.GroupId.HasValue && string.IsNullOrWhiteSpace(request.Email))
            {
                errors = errors + "," + MwServerConstants.EmailAddress;
            }
            if (!request.CategoryCodeId.HasValue)
            {
                errors = errors + "," + MwServerConstants.MerchantCategoryCode;
            }
            if (!request.StateId.HasValue)
            {
                errors = errors + "," + MwServerConstants.StateId;
            }
            if (!request.CountryId.HasValue)
            {
                errors = errors + "," + MwServerConstants.InvalidCountryCode;
            }

            // A missing CategoryCodeId matches no list entry, so it produces both the
            // required-field message and "CategoryCodeId is not valid." A missing CountryId does
            // the same.
            if (CacheManager.Instance.MerchantCategoryCodeList.All(x => x.Id != request.CategoryCodeId))
            {
                errors += ",CategoryCodeId is not valid.";
            }
            if (CacheManager.Instance.CountryList.All(x => x.Id != request.CountryId))
            {
                errors += ",CountryId is not valid.";
            }
            // The state must exist and belong to the requested country.
            var state = CacheManager.Instance.StateList.FirstOrDefault(x => x.Id == request.StateId);
            if (state == null)
            {
                errors += ",StateId is not valid.";
            }
            else
            {
                if (state.CountryId != request.CountryId)
                {
                    errors += ",CountryId and StateId is not matched.";
                }
            }

            if (request.SettlementAccountType == NormalSettlementAccount && string.IsNullOrWhiteSpace(request.AccountNumber))
            {
                errors = errors + "," + MwServerConstants.BankAccount;
            }
            // Without a group, the settlement currency must be a known currency id; a failure adds
            // the BankAccount message.
            if (!request.GroupId.HasValue && CacheManager.Instance.CurrencyList.All(x => x.Id != request.SettlementCurrency))
            {
                errors = errors + "," + MwServerConstants.BankAccount;
            }
            if (request.SettlementAccountType == SvaSettlementAccount && request.SVAMaxBalanceLimit == null)
            {
                errors = errors + "," + MwServerConstants.SVAMaxBalanceLimit;
            }
            if (!request.GroupId.HasValue && (request.SettlementAccountType != NormalSettlementAccount
                                              && request.SettlementAccountType != SvaSettlementAccount))
            {
                errors = errors + "," + MwServerConstants.SettlementAccount;
            }
            if (request.IsAggregator && request.AggregatorId != null && request.AggregatorId <= 0)
            {
                errors = errors + "," + MwServerConstants.AggregatorMerchant;
            }

            // The aggregator must exist, be on the same bank and be flagged as an aggregator.
            // aggMerchant keeps whatever the lookup returned, even when this adds an error.
            if (!request.IsAggregator && request.AggregatorId != null && request.AggregatorId > 0)
            {
                aggMerchant = MerchantDBHelper.GetMerchantByMerchantId((decimal)request.AggregatorId, false);
                if (aggMerchant == null || (aggMerchant != null && (aggMerchant.BankId != request.BankId || !aggMerchant.IsAggregator)))
                {
                    errors = errors + "," + MwServerConstants.AggregatorMerchant;
                }
            }
            if (!isAllowPayLink && request.PayLinkEnabled)
            {
                errors += ",PayLink is not enabled on level bank.";
            }
            // The parent must exist and be on the same bank. Nothing requires it to be an
            // aggregator.
            if (!request.IsAggregator && request.ParentMerchantId != null && request.ParentMerchantId > 0)
            {
                parentMerchant = MerchantDBHelper.GetMerchantByMerchantId((decimal)request.ParentMerchantId, false);
                if (parentMerchant == null || parentMerchant.BankId != request.BankId)
                {
                    errors = errors + "," + MwServerConstants.ParentMerchant;
                }
            }
            // Allowed characters are English letters, digits, space and . & : ' - @ \ _. For
            // example, "Cafe & Co." passes and "Cafe#1" fails.
            if (!string.IsNullOrWhiteSpace(request.MerchantName) && !IsRegexMatch(request.MerchantName, @"^([a-zA-Z0-9 \.\&\:\'\-\@\\_\\]+)$"))
            {
                errors += ",MerchantName have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.MerchantNameAr) && !IsRegexMatch(request.MerchantNameAr, @"^[\0-9\u0600-\u065F\u066A-\u06EF\u06FA-\u06FF]+[\u0600-\u065F\u066A-\u06EF\u06FA-\u06FF-_\. ]*$"))
            {
                errors += ",MerchantNameAr have special chars.";
            }
            // Address and full-name fields also allow Arabic letters U+0621 to U+064A and
            // Arabic-Indic digits U+0660 to U+0669.
            if (!string.IsNullOrWhiteSpace(request.Address1) && !IsRegexMatch(request.Address1, @"^([a-zA-Z0-9 \.\&\:\'\-\@\\_\\\u0621-\u064A\u0660-\u0669]+)$"))
            {
                errors += ",Address1 have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.Address2) && !IsRegexMatch(request.Address2, @"^([a-zA-Z0-9 \.\&\:\'\-\@\\_\\\u0621-\u064A\u0660-\u0669]+)$"))
            {
                errors += ",Address2 have special chars.";
            }
            // Account number, commercial registration number and contact name allow only letters,
            // digits and spaces.
            if (!string.IsNullOrWhiteSpace(request.AccountNumber) && !IsRegexMatch(request.AccountNumber, @"^[a-zA-Z0-9 ]*$"))
            {
                errors += ",AccountNumber have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.CommercialRegistrationNo) && !IsRegexMatch(request.CommercialRegistrationNo, @"^[a-zA-Z0-9 ]*$"))
            {
                errors += ",CommercialRegistrationNo have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.ContactPersonName) && !IsRegexMatch(request.ContactPersonName, @"^[a-zA-Z0-9 ]*$"))
            {
                errors += ",ContactPersonName have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.CloudNotificationURL) && !IsRegexMatch(request.CloudNotificationURL, @"^([a-zA-Z0-9 \.\&\:\'\-\/\\@]+)$"))
            {
                errors += ",CloudNotificationURL have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.MerchantPayLinkUrl) && !IsRegexMatch(request.MerchantPayLinkUrl, @"^([a-zA-Z0-9 \.\&\:\'\-\/\\@]+)$"))
            {
                errors += ",MerchantPayLinkUrl have special chars.";
            }
            if (!string.IsNullOrWhiteSpace(request.FullName) && !IsRegexMatch(request.FullName, @"^([a-zA-Z0-9 \.\&\:\'\-\@\\_\\\u0621-\u064A\u0660-\u0669]+)$"))
            {
                errors += ",FullName have special chars.";
            }
            var pattern = @"(?i)\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            if (!string.IsNullOrWhiteSpace(request.Email) && !IsRegexMatch(request.Email, pattern))
            {
                errors += ",Email invalid format.";
            }
            if (request.IsMoMoPay)
            {
                // IsMoMoPay requires an explicit MoMoPay mobile number. So the fallback to the
                // contact mobile in MomoPayAccount applies only when the group turns MoMoPay on.
                if (string.IsNullOrWhiteSpace(request.MoMoPayMobileNumber))
                {
                    errors += ",You must enter MoMoPayMobileNumber if IsMoMoPay true";
                }
            }
            return errors;
        }
        private string ValidateMiGS(T request, string errors)
        {
            // When the bank does not allow MasterCard, a single error is added and the field
            // checks are skipped. ValidateMPGS works the same way.
            if (!isAllowMasterCard && request.MiGSEnabled)
            {
                errors += ",MasterCard is not enabled to enable MiGS valid.";
            }
            else
            {
                if (request.MiGSEnabled)
                {
                    if (string.IsNullOrWhiteSpace(request.MiGSAMAMerchantID))
                    {
                        errors += ",MiGSMerchantId is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MiGSAMAUser))
                    {
                        errors += ",MiGSUser is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MiGSAMAPassword))
                    {
                        errors += ",MiGSPassword is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MiGSAMAAccessCode))
                    {
                        errors += ",MiGSAccessCode is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MiGSAMASecretHashKey))
                    {
                        errors += ",MiGSSecretHashKey is not valid.";
                    }
                }
            }
            return errors;
        }
        private string ValidateMPGS(T request, string errors)
        {
            if (!isAllowMasterCard && request.MPGSEnabled)
            {
                errors += ",MasterCard is not enabled to enable MPGS valid.";
            }
            else
            {
                if (request.MPGSEnabled)
                {
                    if (string.IsNullOrWhiteSpace(request.MPGSMerchantName))
                    {
                        errors += ",MPGSMerchantName format is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MPGSPassword))
                    {
                        errors += ",MPGSPassword format is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MPGSURL))
                    {
                        errors += ",MPGSURL format is not valid.";
                    }
                    if (string.IsNullOrWhiteSpace(request.MPGSUserName))
                    {
                        errors += ",MPGSUserName format is not valid.";
                    }
                }
            }
            return errors;
        }
        private string ValidateUPG(T request, string errors)
        {
            if (request.UPGEnabled)
            {
                if (string.IsNullOrWhiteSpace(request.UPGSecretKey))
                {
                    errors += ",UPGSecretKey is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.UPGSecureKey))
                {
                    errors += ",UPGSecureKey is not valid.";
                }
                // A value of zero or below is rejected.
                if (request.UPGMerchantId <= 0)
                {
                    errors += ",UPGMerchantId is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.UPGWebTerminalId))
                {
                    errors += ",UPGWebTerminalId is not valid.";
                }
                // The terminal id is needed only with digital QR, and the Meeza merchant id only
                // when Meeza is turned on as well.
                if (request.UPGDigitalQREnabled.GetValueOrDefault())
                {
                    if (string.IsNullOrWhiteSpace(request.UPGDigitalQRTerminalID))
                    {
                        errors += ",UPGDigitalQRTerminalID is not valid.";
                    }
                    if (request.UPGMeezaDigitalEnabled && string.IsNullOrWhiteSpace(request.UPGMerchantIdMeezaDigital))
                    {
                        errors += ",UPGMerchantIdMeezaDigital is not valid.";
                    }
                }
            }
            return errors;
        }
        private string ValidateEPG(T request, string errors)
        {
            if (request.EPGEnabled)
            {
                if (string.IsNullOrWhiteSpace(request.EPGCustomer))
                {
                    errors += ",EPGCustomer is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.EPGPassword))
                {
                    errors += ",EPGPassword is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.EPGUserName))
                {
                    errors += ",EPGUserName is not valid.";
                }
            }
            return errors;
        }
        private string ValidateCyberSource(T request, string errors)
        {
            if (request.CyberSourceEnabled)
            {
                if (string.IsNullOrWhiteSpace(request.CyberSourceFingerPrintOrgId))
                {
                    errors += ",CyberSourceFingerPrintOrgId is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.CyberSourceKeyId))
                {
                    errors += ",CyberSourceKeyId is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.CyberSourceMerchantId))
                {
                    errors += ",CyberSourceMerchantId is not valid.";
                }
                if (string.IsNullOrWhiteSpace(request.CyberSourceSecretKey))
                {
                    errors += ",CyberSourceSecretKey is not valid.";
                }
            }
            return errors;
        }
        private string ValidatemVisa(T request, string errors)
        {
            if (!isAllowmVisa && request.IsmVisaEnabled)
            {
                errors += ",mVisa is not enabled on bank.";
            }
            return errors;
        }
        private bool ValidateRequestSecureHash(T request, long communicationLogId)
        {
            try
            {
                // Only these four fields are signed. ComposeData sorts them by key, so the
                // position of the BankId entry depends on the value of MwServerConstants.BankId.
                var requestParameters = new Dictionary<string, string>();
                requestParameters.Add("BankMerchantAdminUserName", request.BankMerchantAdminUserName);
                requestParameters.Add("DateTimeLocalTrxn", request.DateTimeLocalTrxn);
                requestParameters.Add("MerchantName", request.MerchantName);
                requestParameters.Add(MwServerConstants.BankId, request.BankId.ToString());
                var data = ComposeData(requestParameters);
                string secureHash = string.Empty;
                var secretKey = string.Empty;
                try
                {
                    // Each bank has its own secret key. Any failure loading it or computing the
                    // hash is logged and replaced by SecureHashError.
                    secretKey = SysConfigurationManager.GetConfParameterValue(ConfParameterConstants.BankSecretKey, request.BankId);
                    secureHash = SecureHash.GenerateSecureHash(data, secretKey);
                }
                catch (Exception ex)
                {
                    LogManager.LogException(ex, communicationLogId);
                    throw new SOLRANEXSystemException(MwServerConstants.SecureHashError);
                }

                //Validate received secureHash
                if (request.SecureHash != secureHash)
                {
                    throw new SOLRANEXSystemException(MwServerConstants.InvalidRequest);
                }
                return true;
            }
            catch (Exception ex)
            {
                validationEx = ex;
                LogManager.LogException(ex, communicationLogId);
            }
            return false;
        }
        private string ComposeData(Dictionary<string, string> requestParameters)
        {
            if (requestParameters == null)
                return string.Empty;
            var data = string.Empty;
            // Keys are sorted with the default string comparer, then joined as key=value pairs and
            // the final '&' is trimmed. For example, {MerchantName: "Shop",
            // BankMerchantAdminUserName: "u"} gives
            // "BankMerchantAdminUserName=u&MerchantName=Shop". A null value gives "Key=".
            requestParameters = requestParameters.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var param in requestParameters)
            {
                data += string.Format("{0}={1}&", param.Key, param.Value);
            }
            return data.Trim(new char[] { '&' });
        }
        public override CommunicationLog FillCommunicationLogObj(T request)
        {
            // A null merchant or terminal leaves its id null in the log. RequestDateTime is local
            // time in the current culture's format.
            return new CommunicationLog()
            {
                RequestDateTime = System.DateTime.Now.ToString(),
                MerchantRefId = requestMerchant == null ? (int?)null : requestMerchant.MerchantRefId,
                TerminalNodeId = requestTerminal == null ? (int?)null : requestTerminal.NodeId
            };
        }

        public bool IsRegexMatch(string value, string regex)
        {
            // Regex.IsMatch throws on a null value, so every caller first checks
            // IsNullOrWhiteSpace.
            return System.Text.RegularExpressions.Regex.IsMatch(value, regex);
        }
    }
}
