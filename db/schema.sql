-- Tables are named after the entity classes (Common.DbPropertyLayer), columns after their properties.

CREATE TABLE "Country" ("Id" int PRIMARY KEY, "Iso" varchar(3) NOT NULL, "Name" varchar(100) NOT NULL, "PhoneCode" varchar(10));
CREATE TABLE "State" ("Id" int PRIMARY KEY, "CountryId" int NOT NULL REFERENCES "Country", "Name" varchar(100) NOT NULL);
CREATE TABLE "Currency" ("Id" int PRIMARY KEY, "Code" varchar(3) NOT NULL, "Describtion" varchar(100) NOT NULL, "DescriptionAr" varchar(100),
  "DecimalPlace" int NOT NULL DEFAULT 2);

CREATE TABLE "Bank" ("BankId" int PRIMARY KEY, "BankName" varchar(100) NOT NULL, "IsActive" boolean NOT NULL DEFAULT true);
CREATE TABLE "Host" ("HostRefId" int PRIMARY KEY, "HostName" varchar(100) NOT NULL, "MessageType" int NOT NULL DEFAULT 0,
  "MessageFormat" int NOT NULL, "ServerIP" varchar(200), "StoreId" varchar(50), "MoMoPayTargetEnvironment" varchar(50),
  "APIUserId" varchar(100), "APIUserPassword" varchar(100));
CREATE TABLE "BankConfiguration" ("BankId" int PRIMARY KEY REFERENCES "Bank", "IsEcommerce" boolean NOT NULL DEFAULT false,
  "IsPos" boolean NOT NULL DEFAULT false, "IsMerchantApp" boolean NOT NULL DEFAULT false, "IsBenefit" boolean NOT NULL DEFAULT false,
  "VPOSEnabled" boolean NOT NULL DEFAULT false, "HostRefIdForPoints" int, "IsDigQR" boolean NOT NULL DEFAULT false,
  "DigQR_IsTahweel" boolean NOT NULL DEFAULT false, "DigQR_IsmVisa" boolean NOT NULL DEFAULT false,
  "AutoResetPassword" boolean NOT NULL DEFAULT false);

CREATE TABLE "ExchangeRate" ("Id" bigserial PRIMARY KEY, "CurrencyCode" varchar(3) NOT NULL, "Rate" numeric(18,6) NOT NULL);
CREATE TABLE "AppVersion" ("Id" serial PRIMARY KEY, "ProductId" varchar(50) NOT NULL, "VersionNo" varchar(20) NOT NULL,
  "ForceUpdate" boolean NOT NULL DEFAULT false);
CREATE TABLE "ProductInfo" ("SystemMode" int NOT NULL);
CREATE TABLE "ErrorMessage" ("Name" varchar(100) PRIMARY KEY, "MessageEn" text NOT NULL, "MessageAr" text);
CREATE TABLE "NotificationMessage" ("Name" varchar(100) PRIMARY KEY, "MessageEn" text NOT NULL, "MessageAr" text);
CREATE TABLE "SysConfiguration" ("Id" serial PRIMARY KEY, "Name" varchar(100) NOT NULL, "BankId" int REFERENCES "Bank", "Value" text);
CREATE TABLE "SurveyQuestion" ("Id" serial PRIMARY KEY, "QuestionEn" text NOT NULL, "QuestionAr" text);

CREATE TABLE "WalletAccount" ("Id" bigserial PRIMARY KEY, "MobileNumber" varchar(20), "MerchantIdTahweel" varchar(50));
CREATE TABLE "mVisaAccount" ("Id" bigserial PRIMARY KEY, "AccountId" varchar(200));
CREATE TABLE "UPGAccountData" ("Id" bigserial PRIMARY KEY, "UPGMerchantId" varchar(50), "UPGSecretKey" varchar(200),
  "MerchantIdTahweel" varchar(50), "IsMeezaDigitalEnabled" boolean NOT NULL DEFAULT false, "IsmVisaEnabled" boolean NOT NULL DEFAULT false,
  "IsDigitalQR" boolean NOT NULL DEFAULT false, "DigitalQRTerminalId" varchar(50));
CREATE TABLE "MomoPayAccount" ("Id" bigserial PRIMARY KEY, "BankId" int, "MomoPayMobileNumber" varchar(20), "IsMaster" boolean NOT NULL DEFAULT false,
  "IsDelivery" boolean NOT NULL DEFAULT false, "IsCommission" boolean NOT NULL DEFAULT false, "IsLogisticFees" boolean NOT NULL DEFAULT false,
  "IsDiscount" boolean NOT NULL DEFAULT false);
CREATE TABLE "MerchantSettlement" ("Id" serial PRIMARY KEY, "SettCurrency" varchar(3) NOT NULL);

CREATE TABLE "Merchant" ("MerchantRefId" serial PRIMARY KEY, "MerchantId" numeric(20) NOT NULL UNIQUE, "MerchantName" varchar(200) NOT NULL,
  "MerchantNameAr" varchar(200), "BankId" int REFERENCES "Bank", "CountryId" int REFERENCES "Country", "StateId" int REFERENCES "State",
  "CreditorAccountNumber" varchar(50), "CategoryCodeId" int, "CategoryCodeName" varchar(100), "MerchantSecureKey" varchar(200),
  "IsTerminalsActive" boolean NOT NULL DEFAULT true, "IsMerchantApp" boolean NOT NULL DEFAULT true, "QRLink" boolean NOT NULL DEFAULT false,
  "CanRefund" boolean, "AggregatorId" int, "SettlementId" int REFERENCES "MerchantSettlement", "IsSVAAccount" boolean NOT NULL DEFAULT false,
  "AllowM2M" boolean NOT NULL DEFAULT false, "AllowCashOut" boolean NOT NULL DEFAULT false, "Enforce3DSecure" boolean NOT NULL DEFAULT false,
  "AmountEnforce3DS" numeric(18,2), "VPOSEnabled" boolean NOT NULL DEFAULT false, "IsTahweel" boolean NOT NULL DEFAULT false,
  "WalletAccountId" bigint REFERENCES "WalletAccount", "IsmVisa" boolean NOT NULL DEFAULT false, "mVisaAccountId" bigint REFERENCES "mVisaAccount",
  "IsMoMoPay" boolean NOT NULL DEFAULT false, "MomoPayAccountId" bigint REFERENCES "MomoPayAccount",
  "IsUPG" boolean NOT NULL DEFAULT false, "UPGAccountId" bigint REFERENCES "UPGAccountData", "IsCyberSource" boolean NOT NULL DEFAULT false,
  "IsMPGS" boolean NOT NULL DEFAULT false, "IsBenefit" boolean NOT NULL DEFAULT false, "IsTouchPoint" boolean NOT NULL DEFAULT false,
  "TouchPointAccountId" bigint, "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "CyberSourceAccount" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "BankId" int NOT NULL,
  "MerchantId" varchar(200), "FingerPrintOrgId" varchar(100));
CREATE TABLE "MPGSAccount" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "BankId" int NOT NULL,
  "MerchantName" varchar(200));

CREATE TABLE "TerminalType" ("Id" int PRIMARY KEY, "Name" varchar(50) NOT NULL);
CREATE TABLE "Terminal" ("NodeId" serial PRIMARY KEY, "TerminalId" numeric(20) NOT NULL UNIQUE, "Name" varchar(100),
  "TerminalTypeId" int REFERENCES "TerminalType", "BankId" int REFERENCES "Bank", "Status" int NOT NULL DEFAULT 0,
  "IsCard" boolean NOT NULL DEFAULT false, "IsDefaultTerminal" boolean NOT NULL DEFAULT false, "AllowRefund" boolean NOT NULL DEFAULT false, "EnableMoto" boolean NOT NULL DEFAULT false,
  "IsDigitalQR" boolean NOT NULL DEFAULT false, "IsTahweel" boolean NOT NULL DEFAULT false, "SuspendTahweel" boolean NOT NULL DEFAULT false,
  "WalletAccountId" bigint REFERENCES "WalletAccount", "IsMVisa" boolean NOT NULL DEFAULT false, "SuspendmVisa" boolean NOT NULL DEFAULT false);
CREATE TABLE "TerminalMerchant" ("NodeId" int NOT NULL REFERENCES "Terminal", "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "IsPrimary" boolean NOT NULL DEFAULT true, PRIMARY KEY ("NodeId", "MerchantRefId"));
CREATE TABLE "VposTerminalConfig" ("NodeId" int PRIMARY KEY REFERENCES "Terminal", "TerminalId" varchar(20), "RefundEnabled" boolean NOT NULL DEFAULT false);

CREATE TABLE "UserProfile" ("UserId" serial PRIMARY KEY, "UserName" varchar(256) NOT NULL UNIQUE, "UserType" varchar(50),
  "Status" int NOT NULL DEFAULT 0, "MerchantRefId" int REFERENCES "Merchant", "TerminalNodeId" int REFERENCES "Terminal",
  "BankId" int REFERENCES "Bank", "Email" varchar(256), "Phone" varchar(20), "Lang" varchar(10), "ForceChangePassword" boolean,
  "ExpirationDate" timestamp, "LastActivityDate" timestamp, "LastIpAddress" varchar(50), "IsDeleted" boolean NOT NULL DEFAULT false,
  "FBToken" text, "AuthToken" varchar(200), "AuthTokenExpiration" timestamp, "SecureHashKey" varchar(200));
CREATE TABLE "webpages_Membership" ("UserId" int PRIMARY KEY REFERENCES "UserProfile", "Password" varchar(256) NOT NULL,
  "PasswordChangedDate" timestamp, "CreateDate" timestamp, "IsConfirmed" boolean, "PasswordVerificationToken" varchar(128),
  "PasswordVerificationTokenExpirationDate" timestamp);
CREATE TABLE "LoginTrial" ("UserId" int PRIMARY KEY REFERENCES "UserProfile", "TrialCount" int NOT NULL DEFAULT 0, "LastLoginDate" timestamp NOT NULL);
CREATE TABLE "LoginTrialsDetails" ("Id" bigserial PRIMARY KEY, "UserId" int NOT NULL REFERENCES "UserProfile", "DateTime" timestamp NOT NULL,
  "IpAddress" varchar(50), "Notes" text);

CREATE TABLE "UserPasswordHistory" ("Id" bigserial PRIMARY KEY, "UserId" int NOT NULL REFERENCES "UserProfile", "PasswordHash" varchar(64) NOT NULL,
  "ChangeDate" timestamp NOT NULL);
CREATE TABLE "UserSurveyAnswer" ("UserId" int NOT NULL REFERENCES "UserProfile", "QuestionId" int NOT NULL REFERENCES "SurveyQuestion",
  "Answer" text NOT NULL, "AnswerDate" timestamp NOT NULL, PRIMARY KEY ("UserId", "QuestionId"));
CREATE TABLE "UserNotification" ("Id" bigserial PRIMARY KEY, "UserName" varchar(256) NOT NULL, "IsSeen" boolean NOT NULL DEFAULT false,
  "Date" timestamp NOT NULL DEFAULT now(), "MerchantRefId" int REFERENCES "Merchant", "Message" text, "MessageAr" text, "From" varchar(100),
  "FromName" varchar(200), "To" varchar(100), "ToName" varchar(200), "IsPaid" boolean NOT NULL DEFAULT false, "TransId" bigint);
CREATE TABLE "AMSBalance" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "Balance" numeric(18,0) NOT NULL DEFAULT 0);

CREATE TABLE "MerchantRequestType" ("Id" serial PRIMARY KEY, "RequestName" varchar(100) NOT NULL, "RequestNameAr" varchar(100));
CREATE TABLE "SupportTicketSeverityType" ("Id" serial PRIMARY KEY, "Name" varchar(50) NOT NULL, "NameAr" varchar(50));
CREATE TABLE "MerchantRequest" ("Id" bigserial PRIMARY KEY, "RequestTypeId" int NOT NULL, "RequestDateTime" timestamp NOT NULL,
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "SeverityTypeId" int NOT NULL,
  "CreatorId" int NOT NULL REFERENCES "UserProfile", "IsHandled" boolean NOT NULL DEFAULT false, "Comments" text, "Details" text);
CREATE TABLE "MerchantRequestMessage" ("Id" bigserial PRIMARY KEY, "MerchantRequestId" bigint NOT NULL REFERENCES "MerchantRequest",
  "UserId" int NOT NULL REFERENCES "UserProfile", "MessageDetails" text, "MessageDate" timestamp NOT NULL);

CREATE TABLE "CommunicationLog" ("Id" bigserial PRIMARY KEY, "ServiceName" varchar(200), "RequestDateTime" varchar(50),
  "ResponseDateTime" varchar(50), "MerchantRefId" int, "TerminalNodeId" int, "InternalRequest" text, "InternalResponse" text,
  "ExternalRequest" text, "ExternalResponse" text);
CREATE TABLE "CommunicationMessage" ("Id" bigserial PRIMARY KEY, "CommunicationLogId" bigint, "Message" text, "Response" text,
  "MethodName" varchar(200), "LogDate" timestamp NOT NULL);
CREATE TABLE "ExceptionLog" ("Id" bigserial PRIMARY KEY, "CommunicationLogId" bigint, "ExceptionType" varchar(300), "Message" text,
  "StackTrace" text, "LogDate" timestamp NOT NULL);
CREATE TABLE "RequestReplay" ("TerminalId" varchar(50) NOT NULL, "DateTimeLocalTrxn" varchar(20) NOT NULL,
  PRIMARY KEY ("TerminalId", "DateTimeLocalTrxn"));
CREATE TABLE "MomoPayCallBackRequest" ("IdGuid" uuid PRIMARY KEY, "CallBackType" int NOT NULL, "CallBackStatus" int NOT NULL,
  "MobileNumber" varchar(20), "HostRefId" int, "RequestStr" text, "ResponseStr" text);

-- Payment-link orders (invoice cloud).
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "Address1" varchar(200), ADD COLUMN IF NOT EXISTS "Logo" bytea, ADD COLUMN IF NOT EXISTS "MerchantPayLinkUrl" varchar(300),
  ADD COLUMN IF NOT EXISTS "IsInvoiceCloud" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsAllowCard" boolean NOT NULL DEFAULT true,
  ADD COLUMN IF NOT EXISTS "YallaPay" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsPresentment" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "TermsAndConditions" text, ADD COLUMN IF NOT EXISTS "TermsAndConditionsEnabled" boolean NOT NULL DEFAULT false;
ALTER TABLE "Terminal" ADD COLUMN IF NOT EXISTS "DigQRNodeId" int REFERENCES "Terminal", ADD COLUMN IF NOT EXISTS "WT_PublicKey" text,
  ADD COLUMN IF NOT EXISTS "IsPayOnDelivery" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "YallaPay" boolean NOT NULL DEFAULT false;
ALTER TABLE "VposTerminalConfig" ADD COLUMN IF NOT EXISTS "PaylinkEnabled" boolean NOT NULL DEFAULT false;
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "IsEcommerce_ICS" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsEcommerce_NPS" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsEcommerce_NPG" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "YallaPay" boolean NOT NULL DEFAULT false;
CREATE TABLE "QROrderDetails" ("OrderId" varchar(50) PRIMARY KEY, "MerchantID" varchar(20) NOT NULL, "TerminalID" varchar(20) NOT NULL);
CREATE TABLE "OrderDocuments" ("OrderId" bigint PRIMARY KEY, "DocumentFilePath" varchar(500), "DocumentFileName" varchar(200), "FileDescription" text);
CREATE TABLE "InstallmentBin" ("BankId" int NOT NULL REFERENCES "Bank", "Bin" varchar(10) NOT NULL, PRIMARY KEY ("BankId", "Bin"));
CREATE TABLE "Transaction" ("ID" bigserial PRIMARY KEY, "MessageId" varchar(50), "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "TxnTypeId" int NOT NULL, "TransactionMethodId" int NOT NULL, "Amount" numeric(18,0) NOT NULL,
  "CurrencyId" int NOT NULL, "ResponseCode" int, "Mobile" varchar(20), "Email" varchar(256), "ExtraInformation" text, "InvoiceNumber" varchar(100),
  "BillerId" varchar(50), "OrderId" varchar(50), "ExternalReceiptNo" varchar(100), "MerchantReference" varchar(100), "Date" timestamp NOT NULL);

-- Merchants and terminals (issue 5)
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "ContactPersonPhone" varchar(20), ADD COLUMN IF NOT EXISTS "Lat" numeric(10,6), ADD COLUMN IF NOT EXISTS "Lang" numeric(10,6),
  ADD COLUMN IF NOT EXISTS "IsLBAnonymousSecureHashVersionTwo" boolean NOT NULL DEFAULT false;
CREATE TABLE "MerchantCategoryCode" ("Id" int PRIMARY KEY, "CatName" varchar(100) NOT NULL);
CREATE TABLE "GroupCategoryCodeAccounts" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank", "GroupName" varchar(100) NOT NULL,
  "SettlementCurrency" int, "IsTokenized" boolean NOT NULL DEFAULT false, "TokenizationType" int, "MomopayEnable" boolean NOT NULL DEFAULT false,
  "NotifyURL" varchar(300), "CyberSourceAccountId" bigint, "InvoiceCloudEnable" boolean NOT NULL DEFAULT false,
  "PayLinkEnabled" boolean NOT NULL DEFAULT false, "EnForce3DS" boolean NOT NULL DEFAULT false);
CREATE TABLE "GroupCategoryCodeRelation" ("GroupId" int NOT NULL REFERENCES "GroupCategoryCodeAccounts",
  "CategoryCodeId" int NOT NULL REFERENCES "MerchantCategoryCode", PRIMARY KEY ("GroupId", "CategoryCodeId"));
CREATE TABLE "AnonymousSecureHash" ("SecureHash" varchar(200) NOT NULL, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "CreationDate" timestamp NOT NULL, PRIMARY KEY ("SecureHash", "MerchantRefId", "TerminalNodeId"));
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "IsLBAnonymousSecureHash" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsMIGS" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsTokenized" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsApplePay" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "ApplePayAccountId" int,
  ADD COLUMN IF NOT EXISTS "Address1" varchar(200), ADD COLUMN IF NOT EXISTS "Address2" varchar(200), ADD COLUMN IF NOT EXISTS "MerchantPayLinkUrl" varchar(300), ADD COLUMN IF NOT EXISTS "IsMoMoPay" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "MomoPayAccountId" bigint, ADD COLUMN IF NOT EXISTS "Logo" bytea, ADD COLUMN IF NOT EXISTS "IsMeeza" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsNPG" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsEPG" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "EPGAccountId" bigint, ADD COLUMN IF NOT EXISTS "IsPayLink" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "TermsAndConditions" text,
  ADD COLUMN IF NOT EXISTS "TermsAndConditionsEnabled" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "ContactPersonName" varchar(100), ADD COLUMN IF NOT EXISTS "IsAggregator" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "MerchantParentId" int, ADD COLUMN IF NOT EXISTS "AcquirerId" varchar(50), ADD COLUMN IF NOT EXISTS "CommercialRegNo" varchar(50), ADD COLUMN IF NOT EXISTS "IsAuthCapture" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsAuthCaptureMPGS" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsAuthCaptureEPG" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsSetmVisaBinRange" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "NotifyURL" varchar(300), ADD COLUMN IF NOT EXISTS "NotifySecretKey" varchar(200),
  ADD COLUMN IF NOT EXISTS "IsInvoiceCloud" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsDeclineNot3DS" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "YallaPay" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsManualSettlement" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsMobileSDK" boolean NOT NULL DEFAULT false;
ALTER TABLE "Terminal" ADD COLUMN IF NOT EXISTS "WT_PublicKey" text, ADD COLUMN IF NOT EXISTS "WT_Domain" varchar(200), ADD COLUMN IF NOT EXISTS "DigQRNodeId" int, ADD COLUMN IF NOT EXISTS "IsDefaultTerminal" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "IsPayOnDelivery" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "AcquirerTerminalId" varchar(50), ADD COLUMN IF NOT EXISTS "DeployDate" timestamp, ADD COLUMN IF NOT EXISTS "mVisaAccountId" bigint,
  ADD COLUMN IF NOT EXISTS "TerminalTemplateId" int, ADD COLUMN IF NOT EXISTS "ApplicationVersionId" int, ADD COLUMN IF NOT EXISTS "MerchantBranchId" int;
ALTER TABLE "Bank" ADD COLUMN IF NOT EXISTS "Logo" bytea, ADD COLUMN IF NOT EXISTS "HostsOrderEcommerce" int[];
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "USSD" varchar(50), ADD COLUMN IF NOT EXISTS "LightBoxLogo" bytea, ADD COLUMN IF NOT EXISTS "mVisaBin" varchar(10),
  ADD COLUMN IF NOT EXISTS "IsRegisterMerchantWithoutApprovalPipeline" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "Ecommerce_ICS_IsMiGS" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "Ecommerce_ICS_IsBankHost" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsEcommerce_ICS" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "Pos_ICS_IsMiGS" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "Pos_ICS_IsBankHost" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsPos_ICS" boolean NOT NULL DEFAULT false;
ALTER TABLE "CyberSourceAccount" ADD COLUMN IF NOT EXISTS "KeyId" varchar(200), ADD COLUMN IF NOT EXISTS "SecretKey" varchar(300), ADD COLUMN IF NOT EXISTS "OrgUnitId" varchar(100), ADD COLUMN IF NOT EXISTS "SamsungPayServiceId" varchar(100),
  ADD COLUMN IF NOT EXISTS "BankHostId" int, ADD COLUMN IF NOT EXISTS "IsDeleted" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsSubMerchant" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "AggregatorId" varchar(50);
ALTER TABLE "MPGSAccount" ADD COLUMN IF NOT EXISTS "UserName" varchar(200), ADD COLUMN IF NOT EXISTS "Password" varchar(200), ADD COLUMN IF NOT EXISTS "URL" varchar(300), ADD COLUMN IF NOT EXISTS "BankHostId" int;
ALTER TABLE "MerchantSettlement" ADD COLUMN IF NOT EXISTS "SettlementAccountType" int NOT NULL DEFAULT 1, ADD COLUMN IF NOT EXISTS "SettBankAccName" varchar(100), ADD COLUMN IF NOT EXISTS "SettBankAccNumber" varchar(200);
ALTER TABLE "UPGAccountData" ALTER "UPGMerchantId" TYPE bigint USING "UPGMerchantId"::bigint, ADD COLUMN IF NOT EXISTS "SecretKey" varchar(200),
  ADD COLUMN IF NOT EXISTS "SecureKeyForUPG" varchar(200), ADD COLUMN IF NOT EXISTS "WebTerminalId" varchar(50), ADD COLUMN IF NOT EXISTS "CreationDate" timestamp;
ALTER TABLE "mVisaAccount" ADD COLUMN IF NOT EXISTS "BankId" int, ADD COLUMN IF NOT EXISTS "IsTemp" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsMerchant" boolean NOT NULL DEFAULT false;
ALTER TABLE "VposTerminalConfig" ADD COLUMN IF NOT EXISTS "AvailableTabs" varchar(20), ADD COLUMN IF NOT EXISTS "DefaultTab" varchar(5), ADD COLUMN IF NOT EXISTS "LangaugeOption" varchar(20), ADD COLUMN IF NOT EXISTS "DefaultLanguage" varchar(5),
  ADD COLUMN IF NOT EXISTS "ManualEntry" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "Force3DS" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "NFCEnabled" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "PaylinkEnabled" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "QREnable" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "VASEnabled" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "VoidEnabled" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "YallaServicesEnabled" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsPresent" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "LinkedAppName" varchar(100);
ALTER TABLE "AMSBalance" ADD COLUMN IF NOT EXISTS "MaxBalanceLimit" numeric(18,2);
CREATE SEQUENCE "MerchantIdSeq" START 10000000001;
CREATE SEQUENCE "TerminalIdSeq" START 20000000001;
CREATE TABLE "MiGSAccount" ("Id" bigserial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "BankId" int NOT NULL, "AMAUser" varchar(200),
  "AMAAccessCode" varchar(200), "AMAMerchantId" varchar(200), "AMAPassword" varchar(200), "AMASecretHashKey" varchar(300), "HostRefId" int, "BankHostId" int,
  "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "ApplePayAccount" ("Id" serial PRIMARY KEY, "InternalMerchantIdentifier" varchar(200));
CREATE TABLE "EPGAccount" ("Id" bigserial PRIMARY KEY, "Customer" varchar(100), "UserName" varchar(100), "Password" varchar(200));
CREATE TABLE "TokenizationAccount" ("Id" bigserial PRIMARY KEY, "MerchantRefId" int REFERENCES "Merchant", "TokenizationType" int NOT NULL DEFAULT 0,
  "ApiKey" varchar(200));
CREATE TABLE "TransactionLimit" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "MinTxnAmount" numeric(18,2), "MaxTxnLimit" numeric(18,2),
  "DailyLimitAmount" numeric(18,2), "MonthlyLimitAmount" numeric(18,2), "MaxTxnCountDay" int);
CREATE TABLE "BankHost" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank", "HostType" int NOT NULL, "IsMaster" boolean NOT NULL DEFAULT false);
CREATE TABLE "MerchantApprovalPipeline" ("Id" bigserial PRIMARY KEY, "BankId" int NOT NULL, "CreatorId" int, "Request" text NOT NULL,
  "Status" varchar(20) NOT NULL DEFAULT 'Waiting', "CreationDate" timestamp NOT NULL DEFAULT now());
CREATE TABLE "MerchantBranch" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "Code" varchar(50), "Name" varchar(100),
  "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "InventoryTerminal" ("Id" serial PRIMARY KEY, "SerialNumber" varchar(50) NOT NULL UNIQUE, "BankId" int, "TerminalTypeId" int NOT NULL,
  "StatusId" int NOT NULL DEFAULT 1, "NodeId" int);
CREATE TABLE "TerminalTemplate" ("Id" serial PRIMARY KEY, "Name" varchar(100) NOT NULL, "BankId" int, "TerminalType_Id" int NOT NULL);
CREATE TABLE "ApplicationVersion" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL, "VersionNo" varchar(20) NOT NULL, "TerminalType_Id" int NOT NULL);

CREATE TABLE "TransactionTypes" ("TransactionTypeId" int PRIMARY KEY, "Name" varchar(100) NOT NULL, "NameAr" varchar(100),
  "TransactionChannel" int NOT NULL, "IsRefund" boolean NOT NULL DEFAULT false);
CREATE TABLE "PushPaymentOrder" ("Id" bigserial PRIMARY KEY, "Amount" numeric(18,3) NOT NULL, "Currency" int NOT NULL REFERENCES "Currency",
  "Email" varchar(256), "MerchantReference" varchar(100), "MobileNumber" varchar(20), "OriginalTxnId" bigint, "TxnType" int NOT NULL,
  "Status" int NOT NULL, "TxnId" bigint, "ExpiryDateTime" timestamp NOT NULL, "TerminalNodeId" int NOT NULL REFERENCES "Terminal",
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "CreationTime" timestamp, "UpdateTime" timestamp);
-- Other payment methods: card tokenization, Apple Pay, Samsung Pay, loyalty points.
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "IsTokenized" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "TokenizationAccountId" int REFERENCES "TokenizationAccount";
CREATE TABLE "TouchPointAccount" ("Id" bigserial PRIMARY KEY, "SubMerchantId" varchar(50), "SubMerchantName" varchar(200));
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "IsApplePay" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "ApplePayAccountId" int REFERENCES "ApplePayAccount";
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "IsApplePay" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "DomainNames" text,
  ADD COLUMN IF NOT EXISTS "EncryptTo" varchar(200), ADD COLUMN IF NOT EXISTS "PartnerMerchantName" varchar(200);
ALTER TABLE "Host" ADD COLUMN IF NOT EXISTS "TPEncryptionKey" varchar(200), ADD COLUMN IF NOT EXISTS "TPMerchantId" varchar(50), ADD COLUMN IF NOT EXISTS "TPMerchantName" varchar(200),
  ADD COLUMN IF NOT EXISTS "SamsungPaySDKJS" varchar(300);
ALTER TABLE "CyberSourceAccount" ADD COLUMN IF NOT EXISTS "SamsungPayServiceId" varchar(100);
CREATE TABLE "ThreeDSTrxn" ("ThreeDSTxnGuid" uuid PRIMARY KEY, "TxnStatus" int NOT NULL, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "ReturnURL" varchar(500), "ResponseURL" varchar(500), "GatewayType" varchar(50),
  "Currency" varchar(3), "Amount" numeric(18,3) NOT NULL, "PaymentServerURL" varchar(500), "MerchTxnRef" varchar(100), "OrderInfo" varchar(100),
  "Command" text, "OriginalRequest" text, "CreateDate" timestamp NOT NULL);
-- Card payments and 3-D Secure.
ALTER TABLE "Bank" ADD COLUMN IF NOT EXISTS "HostsOrderEcommerce" int[];
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "IsEcommerce_ICS" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "NPGECommerceAcquirerCode" varchar(20);
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "AcquirerId" varchar(20);
ALTER TABLE "Terminal" ADD COLUMN IF NOT EXISTS "AcquirerTerminalId" varchar(20);
CREATE TABLE IF NOT EXISTS "Transaction" ("ID" bigserial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "TxnTypeId" int NOT NULL, "TransactionMethodId" int NOT NULL, "Amount" numeric(18,0) NOT NULL,
  "CurrencyId" int NOT NULL, "ResponseCode" int, "ExternalReceiptNo" varchar(100), "MerchantReference" varchar(100), "Date" timestamp NOT NULL);
ALTER TABLE "Transaction" ADD COLUMN IF NOT EXISTS "MessageTypeId" int, ADD COLUMN IF NOT EXISTS "CardNo" varchar(30),
  ADD COLUMN IF NOT EXISTS "CardHolderName" varchar(100), ADD COLUMN IF NOT EXISTS "HostRefId" int, ADD COLUMN IF NOT EXISTS "RRN" numeric(20),
  ADD COLUMN IF NOT EXISTS "STAN" varchar(10), ADD COLUMN IF NOT EXISTS "AuthCode" varchar(10),
  ADD COLUMN IF NOT EXISTS "IsCaptured" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "IsVoided" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "OriginalTxnId" bigint;
CREATE TABLE "TransactionRoute" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank", "IIN" varchar(6) NOT NULL,
  "MerchantRefId" int REFERENCES "Merchant", "HostId" int REFERENCES "Host");
CREATE TABLE "ShadowBalance" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "MaxLimit" numeric(18,2) NOT NULL,
  "Consumed" numeric(18,2) NOT NULL DEFAULT 0);
-- Bills and invoices: the short receipt links and the bank's notification host.
CREATE TABLE "ShortUrl" ("Code" varchar(20) PRIMARY KEY, "LongUrl" varchar(1000) NOT NULL);
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "HostRefIdForNotification" int;
-- src/PayLinkManagement.cs: BENEFIT accounts, MoMo registration.
ALTER TABLE "Host" ADD COLUMN IF NOT EXISTS "BankId" int REFERENCES "Bank";
ALTER TABLE "MomoPayCallBackRequest" ADD COLUMN IF NOT EXISTS "MerchantRefId" int REFERENCES "Merchant";
CREATE TABLE "BenefitAccount" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "TranportalID" varchar(200), "Password" varchar(200),
  "ResourceKey" varchar(200), "URL" varchar(300), "IV" varchar(200));
-- QR and wallet
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "Logo" bytea, ADD COLUMN IF NOT EXISTS "IsAllowCard" boolean NOT NULL DEFAULT true;
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "EnableMomoQRGenerator" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "USSD" varchar(50);
ALTER TABLE "MomoPayAccount" ADD COLUMN IF NOT EXISTS "EnableMomoQRGenerator" boolean NOT NULL DEFAULT false;
ALTER TABLE "UPGAccountData" ADD COLUMN IF NOT EXISTS "WebTerminalId" varchar(50);
ALTER TABLE "UserNotification" ADD COLUMN IF NOT EXISTS "ISOQR" text, ADD COLUMN IF NOT EXISTS "IsPaid" boolean NOT NULL DEFAULT false;
ALTER TABLE "AMSBalance" ADD COLUMN IF NOT EXISTS "ShadowBalance" numeric(18,0) NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS "TransactionTypes" ("TransactionTypeId" int PRIMARY KEY, "Name" varchar(100) NOT NULL, "NameAr" varchar(100),
  "TransactionChannel" int NOT NULL, "IsRefund" boolean NOT NULL DEFAULT false);
-- MoMo Pay payments and settlement: sub-merchant shares of master transactions, their transfers after delivery and refunds.
ALTER TABLE "Host" ADD COLUMN IF NOT EXISTS "BankId" int REFERENCES "Bank", ADD COLUMN IF NOT EXISTS "ManualCheckStatus" boolean NOT NULL DEFAULT false;
ALTER TABLE "CommunicationLog" ADD COLUMN IF NOT EXISTS "TransactionLogId" bigint;
ALTER TABLE "Transaction" ADD COLUMN IF NOT EXISTS "HostRefId" int, ADD COLUMN IF NOT EXISTS "URN" varchar(50);
ALTER TABLE "MomoPayCallBackRequest" ADD COLUMN IF NOT EXISTS "MerchantRefId" int, ADD COLUMN IF NOT EXISTS "TerminalNodeId" int, ADD COLUMN IF NOT EXISTS "TransactionId" bigint,
  ADD COLUMN IF NOT EXISTS "MasterTransactionId" bigint, ADD COLUMN IF NOT EXISTS "MerchantReference" varchar(100), ADD COLUMN IF NOT EXISTS "TransactionAmount" bigint,
  ADD COLUMN IF NOT EXISTS "TransactionDeliveryAmount" bigint, ADD COLUMN IF NOT EXISTS "TransactionLogisticFees" bigint, ADD COLUMN IF NOT EXISTS "TransactionCommissionAmount" bigint,
  ADD COLUMN IF NOT EXISTS "TransactionDiscountAmount" bigint, ADD COLUMN IF NOT EXISTS "CreateDate" timestamp NOT NULL DEFAULT clock_timestamp();
CREATE TABLE "AMSTransactions" ("Id" bigserial PRIMARY KEY, "TxnId" bigint UNIQUE, "MerchantRefID" int REFERENCES "Merchant",
  "NetAmount" bigint NOT NULL DEFAULT 0, "IsSettled" boolean NOT NULL DEFAULT false);
CREATE TABLE "MomoPaySettelmentAfterDelivery" ("Id" bigserial PRIMARY KEY, "MasterTransactionId" bigint NOT NULL, "TransactionId" bigint,
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL, "DeliveryOriginalId" bigint, "IsRefund" boolean NOT NULL DEFAULT false,
  "IsSettled" boolean NOT NULL DEFAULT false, "Amount" bigint NOT NULL, "DeliveryAmount" bigint NOT NULL DEFAULT 0, "LogisticFeesAmount" bigint,
  "CommissionAmount" bigint, "DiscountAmount" bigint);
CREATE TABLE "MomoPayTransferAfterDeliveryStatus" ("Id" bigserial PRIMARY KEY, "TransactionId" bigint NOT NULL, "TransferDateTime" timestamp NOT NULL,
  "Status" int NOT NULL, "CallBackRequestURL" varchar(500), "CurrencyId" int NOT NULL, "MerchantRefId" bigint NOT NULL, "BankId" int NOT NULL,
  "IsSettled" boolean NOT NULL DEFAULT false, "NetAmount" bigint NOT NULL, "RefundAmount" bigint NOT NULL DEFAULT 0,
  "RefundDeliveryAmount" bigint NOT NULL DEFAULT 0, "RefundedLogisticFees" bigint NOT NULL DEFAULT 0, "RefundedCommissionAmount" bigint,
  "HoldReason" int, "SettlementTransactionId" uuid, "HoldRequestRefId" uuid, "RetryId" bigint);
CREATE TABLE "MomoPayHoldRefundRequest" ("Id" bigserial PRIMARY KEY, "MasterTransactionId" bigint NOT NULL, "TransactionID" bigint NOT NULL,
  "MerchantRefID" int NOT NULL, "TerminalNodeId" int NOT NULL, "RefundTransactionAmount" bigint NOT NULL, "Status" int NOT NULL);
-- Transaction history, receipts, reports and messages (issue 15).
ALTER TABLE "Transaction" ADD COLUMN IF NOT EXISTS "MessageTypeId" int, ADD COLUMN IF NOT EXISTS "CardNo" varchar(30),
  ADD COLUMN IF NOT EXISTS "CardHolderName" varchar(100), ADD COLUMN IF NOT EXISTS "HostRefId" int, ADD COLUMN IF NOT EXISTS "RRN" varchar(20),
  ADD COLUMN IF NOT EXISTS "STAN" varchar(10), ADD COLUMN IF NOT EXISTS "AuthCode" varchar(10),
  ADD COLUMN IF NOT EXISTS "IsCaptured" boolean NOT NULL DEFAULT false, ADD COLUMN IF NOT EXISTS "OriginalTxnId" bigint,
  ADD COLUMN IF NOT EXISTS "FeeAmount" numeric(18,0) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS "TipAmount" numeric(18,0) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS "Platform" int, ADD COLUMN IF NOT EXISTS "ReceiptToken" varchar(32) NOT NULL DEFAULT replace(gen_random_uuid()::text, '-', '');
CREATE TABLE "TransactionResponse" ("Code" varchar(10) PRIMARY KEY, "Description" varchar(200) NOT NULL, "DescriptionAr" varchar(200));
CREATE TABLE "Legs" ("TransactionId" bigint PRIMARY KEY REFERENCES "Transaction", "LogisticPartnerSettlement" numeric(18,0) NOT NULL DEFAULT 0,
  "MerchantSettlement" numeric(18,0) NOT NULL DEFAULT 0, "LogisticFees" numeric(18,0) NOT NULL DEFAULT 0,
  "MarketplaceCommission" numeric(18,0) NOT NULL DEFAULT 0, "SettlementDate" timestamp);
CREATE TABLE "RequestAndResponce" ("Id" bigserial PRIMARY KEY, "TransactionId" bigint NOT NULL REFERENCES "Transaction", "HostName" varchar(100),
  "Request" text, "Response" text, "RequestDateTime" timestamp NOT NULL DEFAULT now(), "ResponseDateTime" timestamp);
CREATE TABLE IF NOT EXISTS "ShortUrl" ("Code" varchar(20) PRIMARY KEY, "LongUrl" varchar(1000) NOT NULL);
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "HostRefIdForNotification" int;
-- The transactions of invoice-cloud merchants (InvoiceStatus 1 paid, 2 failed).
CREATE VIEW "ExternalTransaction" AS SELECT t."ID" AS "WalletRefNumber", t."MerchantRefId", m."MerchantId"::text AS "MerchantId", m."MerchantParentId",
  m."MerchantName", t."ExternalReceiptNo" AS "JournalNo", t."InvoiceNumber" AS "InvoiceId", t."OrderId", t."BillerId",
  t."TransactionMethodId" AS "PaymentMethod", CASE WHEN t."ResponseCode" = 0 THEN 1 ELSE 2 END AS "InvoiceStatus", t."Amount",
  c."Code" AS "Currency", t."Mobile", t."Date"
  FROM "Transaction" t JOIN "Merchant" m ON m."MerchantRefId" = t."MerchantRefId" LEFT JOIN "Currency" c ON c."Id" = t."CurrencyId"
  WHERE m."IsInvoiceCloud" OR EXISTS (SELECT 1 FROM "Merchant" p WHERE p."MerchantRefId" = m."MerchantParentId" AND p."IsInvoiceCloud");

-- Refunds (issue 14): the refund state of a transaction, why and by whom a refund was made, card tokens and NPS card details of
-- transactions, response texts, domestic routes.
ALTER TABLE "Transaction" ADD COLUMN IF NOT EXISTS "TipAmount" numeric(18,0), ADD COLUMN IF NOT EXISTS "FeeAmount" numeric(18,0),
  ADD COLUMN IF NOT EXISTS "AggregatorId" int, ADD COLUMN IF NOT EXISTS "IsRefunded" boolean NOT NULL DEFAULT false,
  ADD COLUMN IF NOT EXISTS "TotalAmountRefunded" numeric(18,0) NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS "RefundShadowAmount" numeric(18,0) NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS "TahweelSchemeName" varchar(100), ADD COLUMN IF NOT EXISTS "MerchantBranchId" int;
ALTER TABLE "TransactionTypes" ADD COLUMN IF NOT EXISTS "MessageTypeID" varchar(10);
ALTER TABLE "AMSTransactions" ADD COLUMN IF NOT EXISTS "ConvFees" bigint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS "Tips" bigint NOT NULL DEFAULT 0;
ALTER TABLE "Merchant" ADD COLUMN IF NOT EXISTS "IsDomesticRoute" boolean NOT NULL DEFAULT false;
ALTER TABLE "BankConfiguration" ADD COLUMN IF NOT EXISTS "DomesticRoute" boolean NOT NULL DEFAULT false;
CREATE TABLE "RefundTransactionDetails" ("Id" bigserial PRIMARY KEY, "OriginalTxnId" bigint REFERENCES "Transaction", "RefundReason" varchar(250),
  "RefundSource" int NOT NULL, "RefundUserCreatorId" int);
CREATE TABLE "TransactionsToken" ("TransactionId" bigint PRIMARY KEY REFERENCES "Transaction", "Token" varchar(100) NOT NULL);
CREATE TABLE "NPSTransactionDetails" ("TransactionId" bigint PRIMARY KEY REFERENCES "Transaction", "EncryptedCardNo" text);
