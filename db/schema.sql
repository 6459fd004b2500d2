-- Tables are named after the entity classes (Common.DbPropertyLayer), columns after their properties.

CREATE TABLE "Country" ("Id" int PRIMARY KEY, "Iso" varchar(3) NOT NULL, "Name" varchar(100) NOT NULL, "PhoneCode" varchar(10));
CREATE TABLE "State" ("Id" int PRIMARY KEY, "CountryId" int NOT NULL REFERENCES "Country", "Name" varchar(100) NOT NULL);
CREATE TABLE "Currency" ("Id" int PRIMARY KEY, "Code" varchar(3) NOT NULL, "Describtion" varchar(100) NOT NULL,
  "DescriptionAr" varchar(100), "DecimalPlace" int NOT NULL DEFAULT 2);
CREATE TABLE "Bank" ("BankId" int PRIMARY KEY, "BankName" varchar(100) NOT NULL, "IsActive" boolean NOT NULL DEFAULT true,
  "Logo" bytea, "HostsOrderEcommerce" int[]);
CREATE TABLE "Host" ("HostRefId" int PRIMARY KEY, "HostName" varchar(100) NOT NULL, "MessageType" int NOT NULL DEFAULT 0,
  "MessageFormat" int NOT NULL, "ServerIP" varchar(200), "StoreId" varchar(50), "MoMoPayTargetEnvironment" varchar(50),
  "APIUserId" varchar(100), "APIUserPassword" varchar(100), "TPEncryptionKey" varchar(200), "TPMerchantId" varchar(50),
  "TPMerchantName" varchar(200), "SamsungPaySDKJS" varchar(300), "BankId" int REFERENCES "Bank",
  "ManualCheckStatus" boolean NOT NULL DEFAULT false);
CREATE TABLE "BankConfiguration" ("BankId" int PRIMARY KEY REFERENCES "Bank", "IsEcommerce" boolean NOT NULL DEFAULT false,
  "IsPos" boolean NOT NULL DEFAULT false, "IsMerchantApp" boolean NOT NULL DEFAULT false,
  "IsBenefit" boolean NOT NULL DEFAULT false, "VPOSEnabled" boolean NOT NULL DEFAULT false, "HostRefIdForPoints" int,
  "IsDigQR" boolean NOT NULL DEFAULT false, "DigQR_IsTahweel" boolean NOT NULL DEFAULT false,
  "DigQR_IsmVisa" boolean NOT NULL DEFAULT false, "AutoResetPassword" boolean NOT NULL DEFAULT false,
  "IsEcommerce_ICS" boolean NOT NULL DEFAULT false, "IsEcommerce_NPS" boolean NOT NULL DEFAULT false,
  "IsEcommerce_NPG" boolean NOT NULL DEFAULT false, "YallaPay" boolean NOT NULL DEFAULT false, "USSD" varchar(50),
  "LightBoxLogo" bytea, "mVisaBin" varchar(10), "IsRegisterMerchantWithoutApprovalPipeline" boolean NOT NULL DEFAULT false,
  "Ecommerce_ICS_IsMiGS" boolean NOT NULL DEFAULT false, "Ecommerce_ICS_IsBankHost" boolean NOT NULL DEFAULT false,
  "Pos_ICS_IsMiGS" boolean NOT NULL DEFAULT false, "Pos_ICS_IsBankHost" boolean NOT NULL DEFAULT false,
  "IsPos_ICS" boolean NOT NULL DEFAULT false, "IsApplePay" boolean NOT NULL DEFAULT false, "DomainNames" text,
  "EncryptTo" varchar(200), "PartnerMerchantName" varchar(200), "NPGECommerceAcquirerCode" varchar(20),
  "HostRefIdForNotification" int, "EnableMomoQRGenerator" boolean NOT NULL DEFAULT false,
  "DomesticRoute" boolean NOT NULL DEFAULT false);
CREATE TABLE "ExchangeRate" ("Id" bigserial PRIMARY KEY, "CurrencyCode" varchar(3) NOT NULL, "Rate" numeric(18,6) NOT NULL);
CREATE TABLE "AppVersion" ("Id" serial PRIMARY KEY, "ProductId" varchar(50) NOT NULL, "VersionNo" varchar(20) NOT NULL,
  "ForceUpdate" boolean NOT NULL DEFAULT false);
CREATE TABLE "ProductInfo" ("SystemMode" int NOT NULL);
CREATE TABLE "ErrorMessage" ("Name" varchar(100) PRIMARY KEY, "MessageEn" text NOT NULL, "MessageAr" text);
CREATE TABLE "NotificationMessage" ("Name" varchar(100) PRIMARY KEY, "MessageEn" text NOT NULL, "MessageAr" text);
CREATE TABLE "SysConfiguration" ("Id" serial PRIMARY KEY, "Name" varchar(100) NOT NULL, "BankId" int REFERENCES "Bank",
  "Value" text);
CREATE TABLE "SurveyQuestion" ("Id" serial PRIMARY KEY, "QuestionEn" text NOT NULL, "QuestionAr" text);
CREATE TABLE "WalletAccount" ("Id" bigserial PRIMARY KEY, "MobileNumber" varchar(20), "MerchantIdTahweel" varchar(50));
CREATE TABLE "mVisaAccount" ("Id" bigserial PRIMARY KEY, "AccountId" varchar(200), "BankId" int,
  "IsTemp" boolean NOT NULL DEFAULT false, "IsMerchant" boolean NOT NULL DEFAULT false);
CREATE TABLE "UPGAccountData" ("Id" bigserial PRIMARY KEY, "UPGMerchantId" bigint, "UPGSecretKey" varchar(200),
  "MerchantIdTahweel" varchar(50), "IsMeezaDigitalEnabled" boolean NOT NULL DEFAULT false,
  "IsmVisaEnabled" boolean NOT NULL DEFAULT false, "IsDigitalQR" boolean NOT NULL DEFAULT false,
  "DigitalQRTerminalId" varchar(50), "SecretKey" varchar(200), "SecureKeyForUPG" varchar(200), "WebTerminalId" varchar(50),
  "CreationDate" timestamp);
CREATE TABLE "MomoPayAccount" ("Id" bigserial PRIMARY KEY, "BankId" int, "MomoPayMobileNumber" varchar(20),
  "IsMaster" boolean NOT NULL DEFAULT false, "IsDelivery" boolean NOT NULL DEFAULT false,
  "IsCommission" boolean NOT NULL DEFAULT false, "IsLogisticFees" boolean NOT NULL DEFAULT false,
  "IsDiscount" boolean NOT NULL DEFAULT false, "EnableMomoQRGenerator" boolean NOT NULL DEFAULT false);
CREATE TABLE "MerchantSettlement" ("Id" serial PRIMARY KEY, "SettCurrency" varchar(3) NOT NULL,
  "SettlementAccountType" int NOT NULL DEFAULT 1, "SettBankAccName" varchar(100), "SettBankAccNumber" varchar(200));
CREATE TABLE "TokenizationAccount" ("Id" bigserial PRIMARY KEY, "MerchantRefId" int, "TokenizationType" int NOT NULL DEFAULT 0,
  "ApiKey" varchar(200));
CREATE TABLE "Merchant" ("MerchantRefId" serial PRIMARY KEY, "MerchantId" numeric(20) NOT NULL UNIQUE,
  "MerchantName" varchar(200) NOT NULL, "MerchantNameAr" varchar(200), "BankId" int REFERENCES "Bank",
  "CountryId" int REFERENCES "Country", "StateId" int REFERENCES "State", "CreditorAccountNumber" varchar(50),
  "CategoryCodeId" int, "CategoryCodeName" varchar(100), "MerchantSecureKey" varchar(200),
  "IsTerminalsActive" boolean NOT NULL DEFAULT true, "IsMerchantApp" boolean NOT NULL DEFAULT true,
  "QRLink" boolean NOT NULL DEFAULT false, "CanRefund" boolean, "AggregatorId" int,
  "SettlementId" int REFERENCES "MerchantSettlement", "IsSVAAccount" boolean NOT NULL DEFAULT false,
  "AllowM2M" boolean NOT NULL DEFAULT false, "AllowCashOut" boolean NOT NULL DEFAULT false,
  "Enforce3DSecure" boolean NOT NULL DEFAULT false, "AmountEnforce3DS" numeric(18,2),
  "VPOSEnabled" boolean NOT NULL DEFAULT false, "IsTahweel" boolean NOT NULL DEFAULT false,
  "WalletAccountId" bigint REFERENCES "WalletAccount", "IsmVisa" boolean NOT NULL DEFAULT false,
  "mVisaAccountId" bigint REFERENCES "mVisaAccount", "IsMoMoPay" boolean NOT NULL DEFAULT false,
  "MomoPayAccountId" bigint REFERENCES "MomoPayAccount", "IsUPG" boolean NOT NULL DEFAULT false,
  "UPGAccountId" bigint REFERENCES "UPGAccountData", "IsCyberSource" boolean NOT NULL DEFAULT false,
  "IsMPGS" boolean NOT NULL DEFAULT false, "IsBenefit" boolean NOT NULL DEFAULT false,
  "IsTouchPoint" boolean NOT NULL DEFAULT false, "TouchPointAccountId" bigint, "IsDeleted" boolean NOT NULL DEFAULT false,
  "Address1" varchar(200), "Logo" bytea, "MerchantPayLinkUrl" varchar(300), "IsInvoiceCloud" boolean NOT NULL DEFAULT false,
  "IsAllowCard" boolean NOT NULL DEFAULT true, "YallaPay" boolean NOT NULL DEFAULT false,
  "IsPresentment" boolean NOT NULL DEFAULT false, "TermsAndConditions" text,
  "TermsAndConditionsEnabled" boolean NOT NULL DEFAULT false, "ContactPersonPhone" varchar(20), "Lat" numeric(10,6),
  "Lang" numeric(10,6), "IsLBAnonymousSecureHashVersionTwo" boolean NOT NULL DEFAULT false,
  "IsLBAnonymousSecureHash" boolean NOT NULL DEFAULT false, "IsMIGS" boolean NOT NULL DEFAULT false,
  "IsTokenized" boolean NOT NULL DEFAULT false, "IsApplePay" boolean NOT NULL DEFAULT false, "ApplePayAccountId" int,
  "Address2" varchar(200), "IsMeeza" boolean NOT NULL DEFAULT false, "IsNPG" boolean NOT NULL DEFAULT false,
  "IsEPG" boolean NOT NULL DEFAULT false, "EPGAccountId" bigint, "IsPayLink" boolean NOT NULL DEFAULT false,
  "ContactPersonName" varchar(100), "IsAggregator" boolean NOT NULL DEFAULT false, "MerchantParentId" int,
  "AcquirerId" varchar(50), "CommercialRegNo" varchar(50), "IsAuthCapture" boolean NOT NULL DEFAULT false,
  "IsAuthCaptureMPGS" boolean NOT NULL DEFAULT false, "IsAuthCaptureEPG" boolean NOT NULL DEFAULT false,
  "IsSetmVisaBinRange" boolean NOT NULL DEFAULT false, "NotifyURL" varchar(300), "NotifySecretKey" varchar(200),
  "IsDeclineNot3DS" boolean NOT NULL DEFAULT false, "IsManualSettlement" boolean NOT NULL DEFAULT false,
  "IsMobileSDK" boolean NOT NULL DEFAULT false, "TokenizationAccountId" int REFERENCES "TokenizationAccount",
  "IsDomesticRoute" boolean NOT NULL DEFAULT false);
CREATE TABLE "CyberSourceAccount" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "BankId" int NOT NULL, "MerchantId" varchar(200), "FingerPrintOrgId" varchar(100), "KeyId" varchar(200),
  "SecretKey" varchar(300), "OrgUnitId" varchar(100), "SamsungPayServiceId" varchar(100), "BankHostId" int,
  "IsDeleted" boolean NOT NULL DEFAULT false, "IsSubMerchant" boolean NOT NULL DEFAULT false, "AggregatorId" varchar(50));
CREATE TABLE "MPGSAccount" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "BankId" int NOT NULL,
  "MerchantName" varchar(200), "UserName" varchar(200), "Password" varchar(200), "URL" varchar(300), "BankHostId" int);
CREATE TABLE "TerminalType" ("Id" int PRIMARY KEY, "Name" varchar(50) NOT NULL);
CREATE TABLE "Terminal" ("NodeId" serial PRIMARY KEY, "TerminalId" numeric(20) NOT NULL UNIQUE, "Name" varchar(100),
  "TerminalTypeId" int REFERENCES "TerminalType", "BankId" int REFERENCES "Bank", "Status" int NOT NULL DEFAULT 0,
  "IsCard" boolean NOT NULL DEFAULT false, "IsDefaultTerminal" boolean NOT NULL DEFAULT false,
  "AllowRefund" boolean NOT NULL DEFAULT false, "EnableMoto" boolean NOT NULL DEFAULT false,
  "IsDigitalQR" boolean NOT NULL DEFAULT false, "IsTahweel" boolean NOT NULL DEFAULT false,
  "SuspendTahweel" boolean NOT NULL DEFAULT false, "WalletAccountId" bigint REFERENCES "WalletAccount",
  "IsMVisa" boolean NOT NULL DEFAULT false, "SuspendmVisa" boolean NOT NULL DEFAULT false,
  "DigQRNodeId" int REFERENCES "Terminal", "WT_PublicKey" text, "IsPayOnDelivery" boolean NOT NULL DEFAULT false,
  "YallaPay" boolean NOT NULL DEFAULT false, "WT_Domain" varchar(200), "AcquirerTerminalId" varchar(50), "DeployDate" timestamp,
  "mVisaAccountId" bigint, "TerminalTemplateId" int, "ApplicationVersionId" int, "MerchantBranchId" int);
CREATE TABLE "TerminalMerchant" ("NodeId" int NOT NULL REFERENCES "Terminal", "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "IsPrimary" boolean NOT NULL DEFAULT true, PRIMARY KEY ("NodeId", "MerchantRefId"));
CREATE TABLE "VposTerminalConfig" ("NodeId" int PRIMARY KEY REFERENCES "Terminal", "TerminalId" varchar(20),
  "RefundEnabled" boolean NOT NULL DEFAULT false, "PaylinkEnabled" boolean NOT NULL DEFAULT false, "AvailableTabs" varchar(20),
  "DefaultTab" varchar(5), "LangaugeOption" varchar(20), "DefaultLanguage" varchar(5),
  "ManualEntry" boolean NOT NULL DEFAULT false, "Force3DS" boolean NOT NULL DEFAULT false,
  "NFCEnabled" boolean NOT NULL DEFAULT false, "QREnable" boolean NOT NULL DEFAULT false,
  "VASEnabled" boolean NOT NULL DEFAULT false, "VoidEnabled" boolean NOT NULL DEFAULT false,
  "YallaServicesEnabled" boolean NOT NULL DEFAULT false, "IsPresent" boolean NOT NULL DEFAULT false,
  "LinkedAppName" varchar(100));
CREATE TABLE "UserProfile" ("UserId" serial PRIMARY KEY, "UserName" varchar(256) NOT NULL UNIQUE, "UserType" varchar(50),
  "Status" int NOT NULL DEFAULT 0, "MerchantRefId" int REFERENCES "Merchant", "TerminalNodeId" int REFERENCES "Terminal",
  "BankId" int REFERENCES "Bank", "Email" varchar(256), "Phone" varchar(20), "Lang" varchar(10), "ForceChangePassword" boolean,
  "ExpirationDate" timestamp, "LastActivityDate" timestamp, "LastIpAddress" varchar(50),
  "IsDeleted" boolean NOT NULL DEFAULT false, "FBToken" text, "AuthToken" varchar(200), "AuthTokenExpiration" timestamp,
  "SecureHashKey" varchar(200));
CREATE TABLE "webpages_Membership" ("UserId" int PRIMARY KEY REFERENCES "UserProfile", "Password" varchar(256) NOT NULL,
  "PasswordChangedDate" timestamp, "CreateDate" timestamp, "IsConfirmed" boolean, "PasswordVerificationToken" varchar(128),
  "PasswordVerificationTokenExpirationDate" timestamp);
CREATE TABLE "LoginTrial" ("UserId" int PRIMARY KEY REFERENCES "UserProfile", "TrialCount" int NOT NULL DEFAULT 0,
  "LastLoginDate" timestamp NOT NULL);
CREATE TABLE "LoginTrialsDetails" ("Id" bigserial PRIMARY KEY, "UserId" int NOT NULL REFERENCES "UserProfile",
  "DateTime" timestamp NOT NULL, "IpAddress" varchar(50), "Notes" text);
CREATE TABLE "UserPasswordHistory" ("Id" bigserial PRIMARY KEY, "UserId" int NOT NULL REFERENCES "UserProfile",
  "PasswordHash" varchar(64) NOT NULL, "ChangeDate" timestamp NOT NULL);
CREATE TABLE "UserSurveyAnswer" ("UserId" int NOT NULL REFERENCES "UserProfile",
  "QuestionId" int NOT NULL REFERENCES "SurveyQuestion", "Answer" text NOT NULL, "AnswerDate" timestamp NOT NULL,
  PRIMARY KEY ("UserId", "QuestionId"));
CREATE TABLE "UserNotification" ("Id" bigserial PRIMARY KEY, "UserName" varchar(256) NOT NULL,
  "IsSeen" boolean NOT NULL DEFAULT false, "Date" timestamp NOT NULL DEFAULT now(), "MerchantRefId" int REFERENCES "Merchant",
  "Message" text, "MessageAr" text, "From" varchar(100), "FromName" varchar(200), "To" varchar(100), "ToName" varchar(200),
  "IsPaid" boolean NOT NULL DEFAULT false, "TransId" bigint, "ISOQR" text);
CREATE TABLE "AMSBalance" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "Balance" numeric(18,0) NOT NULL DEFAULT 0,
  "MaxBalanceLimit" numeric(18,2), "ShadowBalance" numeric(18,0) NOT NULL DEFAULT 0);
CREATE TABLE "MerchantRequestType" ("Id" serial PRIMARY KEY, "RequestName" varchar(100) NOT NULL, "RequestNameAr" varchar(100));
CREATE TABLE "SupportTicketSeverityType" ("Id" serial PRIMARY KEY, "Name" varchar(50) NOT NULL, "NameAr" varchar(50));
CREATE TABLE "MerchantRequest" ("Id" bigserial PRIMARY KEY, "RequestTypeId" int NOT NULL, "RequestDateTime" timestamp NOT NULL,
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL REFERENCES "Terminal",
  "SeverityTypeId" int NOT NULL, "CreatorId" int NOT NULL REFERENCES "UserProfile", "IsHandled" boolean NOT NULL DEFAULT false,
  "Comments" text, "Details" text);
CREATE TABLE "MerchantRequestMessage" ("Id" bigserial PRIMARY KEY,
  "MerchantRequestId" bigint NOT NULL REFERENCES "MerchantRequest", "UserId" int NOT NULL REFERENCES "UserProfile",
  "MessageDetails" text, "MessageDate" timestamp NOT NULL);
CREATE TABLE "CommunicationLog" ("Id" bigserial PRIMARY KEY, "ServiceName" varchar(200), "RequestDateTime" varchar(50),
  "ResponseDateTime" varchar(50), "MerchantRefId" int, "TerminalNodeId" int, "InternalRequest" text, "InternalResponse" text,
  "ExternalRequest" text, "ExternalResponse" text, "TransactionLogId" bigint);
CREATE TABLE "CommunicationMessage" ("Id" bigserial PRIMARY KEY, "CommunicationLogId" bigint, "Message" text, "Response" text,
  "MethodName" varchar(200), "LogDate" timestamp NOT NULL);
CREATE TABLE "ExceptionLog" ("Id" bigserial PRIMARY KEY, "CommunicationLogId" bigint, "ExceptionType" varchar(300),
  "Message" text, "StackTrace" text, "LogDate" timestamp NOT NULL);
CREATE TABLE "RequestReplay" ("TerminalId" varchar(50) NOT NULL, "DateTimeLocalTrxn" varchar(20) NOT NULL,
  PRIMARY KEY ("TerminalId", "DateTimeLocalTrxn"));
CREATE TABLE "MomoPayCallBackRequest" ("IdGuid" uuid PRIMARY KEY, "CallBackType" int NOT NULL, "CallBackStatus" int NOT NULL,
  "MobileNumber" varchar(20), "HostRefId" int, "RequestStr" text, "ResponseStr" text, "MerchantRefId" int REFERENCES "Merchant",
  "TerminalNodeId" int, "TransactionId" bigint, "MasterTransactionId" bigint, "MerchantReference" varchar(100),
  "TransactionAmount" bigint, "TransactionDeliveryAmount" bigint, "TransactionLogisticFees" bigint,
  "TransactionCommissionAmount" bigint, "TransactionDiscountAmount" bigint,
  "CreateDate" timestamp NOT NULL DEFAULT clock_timestamp());
CREATE TABLE "QROrderDetails" ("OrderId" varchar(50) PRIMARY KEY, "MerchantID" varchar(20) NOT NULL,
  "TerminalID" varchar(20) NOT NULL);
CREATE TABLE "OrderDocuments" ("OrderId" bigint PRIMARY KEY, "DocumentFilePath" varchar(500), "DocumentFileName" varchar(200),
  "FileDescription" text);
CREATE TABLE "InstallmentBin" ("BankId" int NOT NULL REFERENCES "Bank", "Bin" varchar(10) NOT NULL,
  PRIMARY KEY ("BankId", "Bin"));
CREATE TABLE "Transaction" ("ID" bigserial PRIMARY KEY, "MessageId" varchar(50),
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL REFERENCES "Terminal",
  "TxnTypeId" int NOT NULL, "TransactionMethodId" int NOT NULL, "Amount" numeric(18,0) NOT NULL, "CurrencyId" int NOT NULL,
  "ResponseCode" int, "Mobile" varchar(20), "Email" varchar(256), "ExtraInformation" text, "InvoiceNumber" varchar(100),
  "BillerId" varchar(50), "OrderId" varchar(50), "ExternalReceiptNo" varchar(100), "MerchantReference" varchar(100),
  "Date" timestamp NOT NULL, "MessageTypeId" int, "CardNo" varchar(30), "CardHolderName" varchar(100), "HostRefId" int,
  "RRN" numeric(20), "STAN" varchar(10), "AuthCode" varchar(10), "IsCaptured" boolean NOT NULL DEFAULT false,
  "IsVoided" boolean NOT NULL DEFAULT false, "OriginalTxnId" bigint, "URN" varchar(50),
  "FeeAmount" numeric(18,0) NOT NULL DEFAULT 0, "TipAmount" numeric(18,0) NOT NULL DEFAULT 0, "Platform" int,
  "ReceiptToken" varchar(32) NOT NULL DEFAULT replace(gen_random_uuid()::text, '-', ''), "AggregatorId" int,
  "IsRefunded" boolean NOT NULL DEFAULT false, "TotalAmountRefunded" numeric(18,0) NOT NULL DEFAULT 0,
  "RefundShadowAmount" numeric(18,0) NOT NULL DEFAULT 0, "TahweelSchemeName" varchar(100), "MerchantBranchId" int);
CREATE TABLE "MerchantCategoryCode" ("Id" int PRIMARY KEY, "CatName" varchar(100) NOT NULL);
CREATE TABLE "GroupCategoryCodeAccounts" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank",
  "GroupName" varchar(100) NOT NULL, "SettlementCurrency" int, "IsTokenized" boolean NOT NULL DEFAULT false,
  "TokenizationType" int, "MomopayEnable" boolean NOT NULL DEFAULT false, "NotifyURL" varchar(300),
  "CyberSourceAccountId" bigint, "InvoiceCloudEnable" boolean NOT NULL DEFAULT false,
  "PayLinkEnabled" boolean NOT NULL DEFAULT false, "EnForce3DS" boolean NOT NULL DEFAULT false);
CREATE TABLE "GroupCategoryCodeRelation" ("GroupId" int NOT NULL REFERENCES "GroupCategoryCodeAccounts",
  "CategoryCodeId" int NOT NULL REFERENCES "MerchantCategoryCode", PRIMARY KEY ("GroupId", "CategoryCodeId"));
CREATE TABLE "AnonymousSecureHash" ("SecureHash" varchar(200) NOT NULL, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "TerminalNodeId" int NOT NULL REFERENCES "Terminal", "CreationDate" timestamp NOT NULL,
  PRIMARY KEY ("SecureHash", "MerchantRefId", "TerminalNodeId"));
CREATE TABLE "MiGSAccount" ("Id" bigserial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant",
  "BankId" int NOT NULL, "AMAUser" varchar(200), "AMAAccessCode" varchar(200), "AMAMerchantId" varchar(200),
  "AMAPassword" varchar(200), "AMASecretHashKey" varchar(300), "HostRefId" int, "BankHostId" int,
  "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "ApplePayAccount" ("Id" serial PRIMARY KEY, "InternalMerchantIdentifier" varchar(200));
CREATE TABLE "EPGAccount" ("Id" bigserial PRIMARY KEY, "Customer" varchar(100), "UserName" varchar(100), "Password" varchar(200));
CREATE TABLE "TransactionLimit" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "MinTxnAmount" numeric(18,2),
  "MaxTxnLimit" numeric(18,2), "DailyLimitAmount" numeric(18,2), "MonthlyLimitAmount" numeric(18,2), "MaxTxnCountDay" int);
CREATE TABLE "BankHost" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank", "HostType" int NOT NULL,
  "IsMaster" boolean NOT NULL DEFAULT false);
CREATE TABLE "MerchantApprovalPipeline" ("Id" bigserial PRIMARY KEY, "BankId" int NOT NULL, "CreatorId" int,
  "Request" text NOT NULL, "Status" varchar(20) NOT NULL DEFAULT 'Waiting', "CreationDate" timestamp NOT NULL DEFAULT now());
CREATE TABLE "MerchantBranch" ("Id" serial PRIMARY KEY, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "Code" varchar(50),
  "Name" varchar(100), "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "InventoryTerminal" ("Id" serial PRIMARY KEY, "SerialNumber" varchar(50) NOT NULL UNIQUE, "BankId" int,
  "TerminalTypeId" int NOT NULL, "StatusId" int NOT NULL DEFAULT 1, "NodeId" int);
CREATE TABLE "TerminalTemplate" ("Id" serial PRIMARY KEY, "Name" varchar(100) NOT NULL, "BankId" int,
  "TerminalType_Id" int NOT NULL);
CREATE TABLE "ApplicationVersion" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL, "VersionNo" varchar(20) NOT NULL,
  "TerminalType_Id" int NOT NULL);
CREATE TABLE "TransactionTypes" ("TransactionTypeId" int PRIMARY KEY, "Name" varchar(100) NOT NULL, "NameAr" varchar(100),
  "TransactionChannel" int NOT NULL, "IsRefund" boolean NOT NULL DEFAULT false, "MessageTypeID" varchar(10));
CREATE TABLE "PushPaymentOrder" ("Id" bigserial PRIMARY KEY, "Amount" numeric(18,3) NOT NULL,
  "Currency" int NOT NULL REFERENCES "Currency", "Email" varchar(256), "MerchantReference" varchar(100),
  "MobileNumber" varchar(20), "OriginalTxnId" bigint, "TxnType" int NOT NULL, "Status" int NOT NULL, "TxnId" bigint,
  "ExpiryDateTime" timestamp NOT NULL, "TerminalNodeId" int NOT NULL REFERENCES "Terminal",
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "CreationTime" timestamp, "UpdateTime" timestamp);
CREATE TABLE "TouchPointAccount" ("Id" bigserial PRIMARY KEY, "SubMerchantId" varchar(50), "SubMerchantName" varchar(200));
CREATE TABLE "ThreeDSTrxn" ("ThreeDSTxnGuid" uuid PRIMARY KEY, "TxnStatus" int NOT NULL,
  "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL REFERENCES "Terminal",
  "ReturnURL" varchar(500), "ResponseURL" varchar(500), "GatewayType" varchar(50), "Currency" varchar(3),
  "Amount" numeric(18,3) NOT NULL, "PaymentServerURL" varchar(500), "MerchTxnRef" varchar(100), "OrderInfo" varchar(100),
  "Command" text, "OriginalRequest" text, "CreateDate" timestamp NOT NULL);
CREATE TABLE "TransactionRoute" ("Id" serial PRIMARY KEY, "BankId" int NOT NULL REFERENCES "Bank", "IIN" varchar(6) NOT NULL,
  "MerchantRefId" int REFERENCES "Merchant", "HostId" int REFERENCES "Host");
CREATE TABLE "ShadowBalance" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "MaxLimit" numeric(18,2) NOT NULL,
  "Consumed" numeric(18,2) NOT NULL DEFAULT 0);
CREATE TABLE "ShortUrl" ("Code" varchar(20) PRIMARY KEY, "LongUrl" varchar(1000) NOT NULL);
CREATE TABLE "BenefitAccount" ("MerchantRefId" int PRIMARY KEY REFERENCES "Merchant", "TranportalID" varchar(200),
  "Password" varchar(200), "ResourceKey" varchar(200), "URL" varchar(300), "IV" varchar(200));
CREATE TABLE "AMSTransactions" ("Id" bigserial PRIMARY KEY, "TxnId" bigint UNIQUE, "MerchantRefID" int REFERENCES "Merchant",
  "NetAmount" bigint NOT NULL DEFAULT 0, "IsSettled" boolean NOT NULL DEFAULT false, "ConvFees" bigint NOT NULL DEFAULT 0,
  "Tips" bigint NOT NULL DEFAULT 0);
CREATE TABLE "MomoPaySettelmentAfterDelivery" ("Id" bigserial PRIMARY KEY, "MasterTransactionId" bigint NOT NULL,
  "TransactionId" bigint, "MerchantRefId" int NOT NULL REFERENCES "Merchant", "TerminalNodeId" int NOT NULL,
  "DeliveryOriginalId" bigint, "IsRefund" boolean NOT NULL DEFAULT false, "IsSettled" boolean NOT NULL DEFAULT false,
  "Amount" bigint NOT NULL, "DeliveryAmount" bigint NOT NULL DEFAULT 0, "LogisticFeesAmount" bigint, "CommissionAmount" bigint,
  "DiscountAmount" bigint);
CREATE TABLE "MomoPayTransferAfterDeliveryStatus" ("Id" bigserial PRIMARY KEY, "TransactionId" bigint NOT NULL,
  "TransferDateTime" timestamp NOT NULL, "Status" int NOT NULL, "CallBackRequestURL" varchar(500), "CurrencyId" int NOT NULL,
  "MerchantRefId" bigint NOT NULL, "BankId" int NOT NULL, "IsSettled" boolean NOT NULL DEFAULT false,
  "NetAmount" bigint NOT NULL, "RefundAmount" bigint NOT NULL DEFAULT 0, "RefundDeliveryAmount" bigint NOT NULL DEFAULT 0,
  "RefundedLogisticFees" bigint NOT NULL DEFAULT 0, "RefundedCommissionAmount" bigint, "HoldReason" int,
  "SettlementTransactionId" uuid, "HoldRequestRefId" uuid, "RetryId" bigint);
CREATE TABLE "MomoPayHoldRefundRequest" ("Id" bigserial PRIMARY KEY, "MasterTransactionId" bigint NOT NULL,
  "TransactionID" bigint NOT NULL, "MerchantRefID" int NOT NULL, "TerminalNodeId" int NOT NULL,
  "RefundTransactionAmount" bigint NOT NULL, "Status" int NOT NULL);
CREATE TABLE "TransactionResponse" ("Code" varchar(10) PRIMARY KEY, "Description" varchar(200) NOT NULL,
  "DescriptionAr" varchar(200));
-- The parts of a MoMo Pay split payment, by its master transaction: the sub-merchants' shares less commission, the delivery amounts
-- for the logistic partner, the logistic fees and the commissions; settled (at the last payout) once every share is.
CREATE VIEW "Legs" AS SELECT s."MasterTransactionId" AS "TransactionId", sum(s."DeliveryAmount") AS "LogisticPartnerSettlement",
  sum(s."Amount" - coalesce(s."CommissionAmount", 0)) AS "MerchantSettlement", sum(coalesce(s."LogisticFeesAmount", 0)) AS "LogisticFees",
  sum(coalesce(s."CommissionAmount", 0)) AS "MarketplaceCommission", CASE WHEN bool_and(s."IsSettled") THEN max(d."TransferDateTime") END AS "SettlementDate"
  FROM "MomoPaySettelmentAfterDelivery" s LEFT JOIN "MomoPayTransferAfterDeliveryStatus" d ON d."TransactionId" = s."TransactionId" AND d."IsSettled"
  WHERE NOT s."IsRefund" GROUP BY s."MasterTransactionId";
CREATE TABLE "RefundTransactionDetails" ("Id" bigserial PRIMARY KEY, "OriginalTxnId" bigint REFERENCES "Transaction",
  "RefundReason" varchar(250), "RefundSource" int NOT NULL, "RefundUserCreatorId" int);
CREATE TABLE "TransactionsToken" ("TransactionId" bigint PRIMARY KEY REFERENCES "Transaction", "Token" varchar(100) NOT NULL);
CREATE TABLE "NPSTransactionDetails" ("TransactionId" bigint PRIMARY KEY REFERENCES "Transaction", "EncryptedCardNo" text);
CREATE SEQUENCE "MerchantIdSeq" START 10000000001;
CREATE SEQUENCE "TerminalIdSeq" START 20000000001;
CREATE VIEW "ExternalTransaction" AS SELECT t."ID" AS "WalletRefNumber", t."MerchantRefId", m."MerchantId"::text AS "MerchantId", m."MerchantParentId",
  m."MerchantName", t."ExternalReceiptNo" AS "JournalNo", t."InvoiceNumber" AS "InvoiceId", t."OrderId", t."BillerId",
  t."TransactionMethodId" AS "PaymentMethod", CASE WHEN t."ResponseCode" = 0 THEN 1 ELSE 2 END AS "InvoiceStatus", t."Amount",
  c."Code" AS "Currency", t."Mobile", t."Date"
  FROM "Transaction" t JOIN "Merchant" m ON m."MerchantRefId" = t."MerchantRefId" LEFT JOIN "Currency" c ON c."Id" = t."CurrencyId"
  WHERE m."IsInvoiceCloud" OR EXISTS (SELECT 1 FROM "Merchant" p WHERE p."MerchantRefId" = m."MerchantParentId" AND p."IsInvoiceCloud");
-- What a call that stored a transaction sent to its host and got back (its communication log row).
CREATE VIEW "RequestAndResponce" AS SELECT l."Id", l."TransactionLogId" AS "TransactionId", coalesce(h."HostName", l."ServiceName") AS "HostName",
  l."ExternalRequest" AS "Request", l."ExternalResponse" AS "Response", l."RequestDateTime", l."ResponseDateTime"
  FROM "CommunicationLog" l JOIN "Transaction" t ON t."ID" = l."TransactionLogId" LEFT JOIN "Host" h ON h."HostRefId" = t."HostRefId"
  WHERE l."ExternalRequest" IS NOT NULL OR l."ExternalResponse" IS NOT NULL;
ALTER TABLE "TokenizationAccount" ADD FOREIGN KEY ("MerchantRefId") REFERENCES "Merchant";
