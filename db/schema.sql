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
CREATE TABLE "MomoPayAccount" ("Id" bigserial PRIMARY KEY, "MobileNumber" varchar(20) NOT NULL UNIQUE, "IsMaster" boolean NOT NULL DEFAULT false);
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
CREATE TABLE "UserNotification" ("Id" bigserial PRIMARY KEY, "UserName" varchar(256) NOT NULL, "IsSeen" boolean NOT NULL DEFAULT false);
CREATE TABLE "AMSBalance" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "Balance" numeric(18,0) NOT NULL DEFAULT 0);

CREATE TABLE "MerchantRequestType" ("Id" serial PRIMARY KEY, "RequestName" varchar(100) NOT NULL);
CREATE TABLE "SupportTicketSeverityType" ("Id" serial PRIMARY KEY, "Name" varchar(50) NOT NULL);
CREATE TABLE "MerchantRequest" ("Id" bigserial PRIMARY KEY, "RequestTypeId" int NOT NULL, "RequestDateTime" timestamp NOT NULL,
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "SeverityTypeId" int NOT NULL,
  "CreatorId" int NOT NULL REFERENCES "UserProfile", "IsHandled" boolean NOT NULL DEFAULT false);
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
