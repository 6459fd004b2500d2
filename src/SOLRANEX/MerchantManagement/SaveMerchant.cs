/*
 * Registers a merchant from a request, or parks the whole request for approval. On the direct
 * path, rows are written in dependency order. Settlement and optional gateway accounts come first
 * so their generated ids land on the Merchant row. The Merchant row follows, and its MerchantRefId
 * is copied onto per-gateway accounts, limits, tokenization and balance rows and the merchant's
 * user. Banks configured for e-commerce also get a default web terminal linked to the merchant.
 * The request's Merchant object is changed along the way, so it carries the generated ids
 * afterwards.
 */
using Common.Constants;
using Common.DbPropertyLayer;
using Common.Message.MerchantMessages;
using Common.Message.TerminalMessages;
using Framework.Core;
using Framework.Definitions;
using Framework.Manager;
using Newtonsoft.Json;
using SOLRANEX.DBHelper;
using SOLRANEX.Security;
using SOLRANEX.TerminalManagement;
using SOLRANEX.Utilities;
using System;
using System.Linq;

namespace SOLRANEX.MerchantManagement
{
    /// <summary>
    /// Stores a new merchant with a fresh secure key (RC4-encrypted, also set on the request's Merchant),
    /// its settlement, limits and gateway accounts, its user (password mailed), and, where the bank takes
    /// e-commerce payments, its default web terminal. With IsPipeline the request waits for approval instead.
    /// </summary>
    public class SaveMerchant : CubeOperationBase<SaveMerchantReq, SaveMerchantRes>, IBaseOperation<SaveMerchantReq, SaveMerchantRes>
    {
        public bool IsPipeline { get; set; }
        public bool IsAllowPipeline { get; set; }

        protected override void Execute(SaveMerchantReq requestParameter, SaveMerchantRes responseParameter)
        {
            var merchant = requestParameter.Merchant;
            // The key is generated before the pipeline check, so a parked request carries an
            // already encrypted key in its serialized JSON.
            merchant.MerchantSecureKey = RC4DataEncryption.EncryptData(Guid.NewGuid().ToString("N"));
            // Both flags must be true for the request to be parked instead of saved.
            if (IsPipeline && IsAllowPipeline)
            {
                // The whole request is serialized into MerchantApprovalPipeline with the acting
                // user's bank and id. Nothing else is written, and the returned id goes back as
                // PipelineId.
                responseParameter.PipelineId = RegistrationDBHelper.Insert("MerchantApprovalPipeline", "BankId,CreatorId,Request",
                    new { BankId = requestParameter.CurrentUserBankId, CreatorId = requestParameter.CurrentUserId, Request = JsonConvert.SerializeObject(requestParameter) });
                responseParameter.Success = SuccessEnum.Success;
                return;
            }
            var settlement = requestParameter.MerchantSettlementData;
            // The settlement row goes first because the Merchant row needs its id.
            // MerchantSettlementData must be present, as its fields are read right after.
            merchant.SettlementId = (int)RegistrationDBHelper.Insert("MerchantSettlement", "SettCurrency,SettlementAccountType,SettBankAccName,SettBankAccNumber", settlement);
            merchant.CreditorAccountNumber = settlement.SettBankAccName;
            // The category name is copied from the cached category list. An id not in the cache
            // leaves it null.
            merchant.CategoryCodeName = CacheManager.Instance.MerchantCategoryCodeList.FirstOrDefault(c => c.Id == merchant.CategoryCodeId)?.CatName;
            // Each optional gateway account is inserted only when present, and its returned id is
            // kept on the merchant for the Merchant row below.
            if (requestParameter.EPGAccount != null)
            {
                merchant.EPGAccountId = RegistrationDBHelper.Insert("EPGAccount", "Customer,UserName,Password", requestParameter.EPGAccount);
            }
            if (requestParameter.UPGAccountData != null)
            {
                merchant.UPGAccountId = RegistrationDBHelper.Insert("UPGAccountData", "UPGMerchantId,WebTerminalId,SecretKey,SecureKeyForUPG,CreationDate,IsDigitalQR,"
                    + "IsmVisaEnabled,IsMeezaDigitalEnabled,DigitalQRTerminalId,MerchantIdTahweel", requestParameter.UPGAccountData);
            }
            if (requestParameter.MomoPayAccount != null)
            {
                // The MoMo Pay account takes the merchant's bank before it is stored.
                requestParameter.MomoPayAccount.BankId = merchant.BankId;
                merchant.MomoPayAccountId = RegistrationDBHelper.Insert("MomoPayAccount", "BankId,MomoPayMobileNumber", requestParameter.MomoPayAccount);
            }
            // IsmVisa only records whether an mVisa account came with the request. The
            // mVisaAccountId column is written from whatever the merchant object already holds.
            merchant.IsmVisa = requestParameter.MerchantmVisaAccount != null;
            // The column list names the merchant properties written. The value returned for the
            // "MerchantRefId" argument is cast to int and becomes MerchantRefId, which every later
            // row depends on.
            merchant.MerchantRefId = (int)RegistrationDBHelper.Insert("Merchant", "MerchantId,MerchantName,MerchantNameAr,BankId,CountryId,StateId,CreditorAccountNumber,"
                + "CategoryCodeId,CategoryCodeName,MerchantSecureKey,IsTerminalsActive,IsMerchantApp,CanRefund,AggregatorId,SettlementId,IsSVAAccount,Enforce3DSecure,"
                + "IsmVisa,mVisaAccountId,IsUPG,UPGAccountId,IsCyberSource,IsMPGS,IsMIGS,IsEPG,EPGAccountId,IsTokenized,IsMoMoPay,MomoPayAccountId,ContactPersonPhone,"
                + "ContactPersonName,Address1,Address2,MerchantPayLinkUrl,IsPayLink,TermsAndConditionsEnabled,IsAggregator,MerchantParentId,AcquirerId,CommercialRegNo,"
                + "IsAuthCapture,IsAuthCaptureMPGS,IsAuthCaptureEPG,IsSetmVisaBinRange,NotifyURL,NotifySecretKey,IsInvoiceCloud,IsDeclineNot3DS,YallaPay,"
                + "IsManualSettlement,IsMobileSDK", merchant, "MerchantRefId");
            // Each account list may be null or empty. Every account gets the new MerchantRefId
            // before its row is inserted, so these loops must follow the Merchant insert.
            foreach (var account in requestParameter.MerchantMiGSAccount ?? Enumerable.Empty<MiGSAccountVM>())
            {
                account.MerchantRefId = merchant.MerchantRefId;
                RegistrationDBHelper.Insert("MiGSAccount", "MerchantRefId,BankId,AMAUser,AMAAccessCode,AMAMerchantId,AMAPassword,AMASecretHashKey,BankHostId", account);
            }
            foreach (var account in requestParameter.MerchantMPGSAccount ?? Enumerable.Empty<MPGSAccountVM>())
            {
                account.MerchantRefId = merchant.MerchantRefId;
                RegistrationDBHelper.Insert("MPGSAccount", "MerchantRefId,BankId,MerchantName,UserName,Password,URL,BankHostId", account);
            }
            foreach (var account in requestParameter.MerchantCyberSourceAccount ?? Enumerable.Empty<CyberSourceAccountVM>())
            {
                account.MerchantRefId = merchant.MerchantRefId;
                RegistrationDBHelper.Insert("CyberSourceAccount", "MerchantRefId,BankId,MerchantId,FingerPrintOrgId,KeyId,SecretKey,OrgUnitId,SamsungPayServiceId,"
                    + "BankHostId,IsSubMerchant,AggregatorId", account);
            }
            // MerchantTransactionLimit is required: its fields are read unconditionally for the
            // TransactionLimit row.
            var limit = requestParameter.MerchantTransactionLimit;
            DataAccess.Execute("insert into \"TransactionLimit\" (\"MerchantRefId\", \"MinTxnAmount\", \"MaxTxnLimit\", \"DailyLimitAmount\", \"MonthlyLimitAmount\", \"MaxTxnCountDay\")"
                + " values (@MerchantRefId, @MinTxnAmount, @MaxTxnLimit, @DailyLimitAmount, @MonthlyLimitAmount, @MaxTxnCountDay)",
                new { merchant.MerchantRefId, limit.MinTxnAmount, limit.MaxTxnLimit, limit.DailyLimitAmount, limit.MonthlyLimitAmount, limit.MaxTxnCountDay });
            if (requestParameter.TokenizationAccount != null)
            {
                DataAccess.Execute("insert into \"TokenizationAccount\" (\"MerchantRefId\", \"TokenizationType\") values (@MerchantRefId, @TokenizationType)",
                    new { merchant.MerchantRefId, requestParameter.TokenizationAccount.TokenizationType });
            }
            // A balance row with MaxBalanceLimit is created only for stored-value accounts.
            if (merchant.IsSVAAccount)
            {
                DataAccess.Execute("insert into \"AMSBalance\" (\"MerchantRefId\", \"MaxBalanceLimit\") values (@MerchantRefId, @MaxBalanceLimit)",
                    new { merchant.MerchantRefId, requestParameter.MaxBalanceLimit });
            }
            // The user is created after the Merchant row because the profile references
            // MerchantRefId.
            CreateMerchantUser(requestParameter, merchant);
            // A merchant without a bank is looked up as bank 0. Only a configuration with
            // IsEcommerce true creates the web terminal.
            if (CacheManager.Instance.GetBankConfiguration(merchant.BankId ?? 0)?.IsEcommerce == true)
            {
                // The terminal id comes from the NewTerminalId operation for the merchant's bank
                // and is also returned to the caller.
                responseParameter.WebTerminalTerminalId = new NewTerminalId().ExecuteOperation(new NewTerminalIdReq { CurrentUserBankId = merchant.BankId }).Maxvalue;
                // The terminal is an active, card-enabled, default e-commerce terminal named "Web
                // " plus the merchant id. The returned NodeId links it below.
                var nodeId = RegistrationDBHelper.Insert("Terminal", "TerminalId,Name,TerminalTypeId,BankId,Status,IsCard,IsDefaultTerminal,DeployDate", new
                {
                    TerminalId = responseParameter.WebTerminalTerminalId, Name = "Web " + merchant.MerchantId, TerminalTypeId = (int)TerminalTypeIdentifier.Ecommerce,
                    merchant.BankId, Status = (int)Status.Active, IsCard = true, IsDefaultTerminal = true, DeployDate = DateTime.Now
                }, "NodeId");
                // The link marks this terminal as the merchant's primary one.
                DataAccess.Execute("insert into \"TerminalMerchant\" (\"NodeId\", \"MerchantRefId\", \"IsPrimary\") values (@nodeId, @MerchantRefId, true)",
                    new { nodeId = (int)nodeId, merchant.MerchantRefId });
            }
            responseParameter.Success = SuccessEnum.Success;
        }

        private void CreateMerchantUser(SaveMerchantReq requestParameter, Merchant merchant)
        {
            // An eight-character password is generated here and handed to CreateUser. The email
            // below is the only place it leaves this code.
            string password = GeneratePassword.GeneratePasswordWithNotRepeat(8);
            RegistrationDBHelper.CreateUser(new UserProfile
            {
                UserName = requestParameter.MerchantUserName, UserType = UserTypesEnum.Merchant.ToString(), MerchantRefId = merchant.MerchantRefId,
                BankId = merchant.BankId, Email = requestParameter.MerchantUserEmail, Phone = merchant.ContactPersonPhone
            }, password);
            // The mail goes out only when the notification method is Email and an address is
            // given; otherwise the user is created and the password is not sent. Subject and body
            // are looked up in the request's language. The body is formatted with the full name,
            // user name and password, in that order.
            if (requestParameter.MerchantNotificationMethod == (int)MerchantNotificationMethods.Email && !string.IsNullOrWhiteSpace(requestParameter.MerchantUserEmail))
            {
                SendEmail(requestParameter.MerchantUserEmail, GetNotificationMessage("NewUserMailSubject", RequestLanguage),
                    string.Format(GetNotificationMessage("NewUserMailBody", RequestLanguage), requestParameter.MerchantUserFullName, requestParameter.MerchantUserName, password), false, null);
            }
        }
    }
}
