-- Tables are named after the entity classes (Common.DbPropertyLayer), columns after their properties.

CREATE TABLE "Country" ("Id" int PRIMARY KEY, "Iso" varchar(3) NOT NULL, "Name" varchar(100) NOT NULL, "PhoneCode" varchar(10));
CREATE TABLE "State" ("Id" int PRIMARY KEY, "CountryId" int NOT NULL REFERENCES "Country", "Name" varchar(100) NOT NULL);

CREATE TABLE "Bank" ("BankId" int PRIMARY KEY, "BankName" varchar(100) NOT NULL, "IsActive" boolean NOT NULL DEFAULT true);
CREATE TABLE "Host" ("HostRefId" int PRIMARY KEY, "HostName" varchar(100) NOT NULL, "MessageFormat" int NOT NULL, "ServerIP" varchar(200));
CREATE TABLE "BankConfiguration" ("BankId" int PRIMARY KEY REFERENCES "Bank", "IsEcommerce" boolean NOT NULL DEFAULT false,
  "IsPos" boolean NOT NULL DEFAULT false);

CREATE TABLE "ExchangeRate" ("Id" bigserial PRIMARY KEY, "CurrencyCode" varchar(3) NOT NULL, "Rate" numeric(18,6) NOT NULL);
CREATE TABLE "AppVersion" ("Id" serial PRIMARY KEY, "ProductId" varchar(50) NOT NULL, "VersionNo" varchar(20) NOT NULL,
  "ForceUpdate" boolean NOT NULL DEFAULT false);
CREATE TABLE "ProductInfo" ("SystemMode" int NOT NULL);
CREATE TABLE "ErrorMessage" ("Name" varchar(100) PRIMARY KEY, "MessageEn" text NOT NULL, "MessageAr" text);
CREATE TABLE "SysConfiguration" ("Id" serial PRIMARY KEY, "Name" varchar(100) NOT NULL, "BankId" int REFERENCES "Bank", "Value" text);

CREATE TABLE "Merchant" ("MerchantRefId" bigserial PRIMARY KEY, "MerchantId" numeric(20) NOT NULL UNIQUE, "MerchantName" varchar(200) NOT NULL,
  "MerchantNameAr" varchar(200), "BankId" int REFERENCES "Bank", "CountryId" int REFERENCES "Country", "CreditorAccountNumber" varchar(50),
  "CategoryCodeId" int, "CategoryCodeName" varchar(100), "MerchantSecureKey" varchar(200), "IsDeleted" boolean NOT NULL DEFAULT false);
CREATE TABLE "Terminal" ("NodeId" bigserial PRIMARY KEY, "TerminalId" numeric(20) NOT NULL UNIQUE, "Status" int NOT NULL DEFAULT 0,
  "IsCard" boolean NOT NULL DEFAULT false);
CREATE TABLE "TerminalMerchant" ("NodeId" bigint NOT NULL REFERENCES "Terminal", "MerchantRefId" bigint NOT NULL REFERENCES "Merchant",
  "IsPrimary" boolean NOT NULL DEFAULT true, PRIMARY KEY ("NodeId", "MerchantRefId"));

CREATE TABLE "UserProfile" ("UserId" serial PRIMARY KEY, "UserName" varchar(256) NOT NULL UNIQUE, "UserType" varchar(50),
  "MerchantRefId" bigint REFERENCES "Merchant", "TerminalNodeId" bigint REFERENCES "Terminal", "BankId" int REFERENCES "Bank",
  "FBToken" text, "AuthToken" varchar(200), "AuthTokenExpiration" timestamp);
CREATE TABLE "webpages_Membership" ("UserId" int PRIMARY KEY REFERENCES "UserProfile", "Password" varchar(256) NOT NULL,
  "PasswordChangedDate" timestamp, "CreateDate" timestamp, "IsConfirmed" boolean);

CREATE TABLE "CommunicationLog" ("Id" bigserial PRIMARY KEY, "ServiceName" varchar(200), "RequestDateTime" varchar(50),
  "ResponseDateTime" varchar(50), "MerchantRefId" bigint, "TerminalNodeId" bigint, "InternalRequest" text, "InternalResponse" text,
  "ExternalRequest" text, "ExternalResponse" text);
CREATE TABLE "ExceptionLog" ("Id" bigserial PRIMARY KEY, "CommunicationLogId" bigint, "ExceptionType" varchar(300), "Message" text,
  "StackTrace" text, "LogDate" timestamp NOT NULL);
CREATE TABLE "RequestReplay" ("TerminalId" varchar(50) NOT NULL, "DateTimeLocalTrxn" varchar(20) NOT NULL,
  PRIMARY KEY ("TerminalId", "DateTimeLocalTrxn"));
