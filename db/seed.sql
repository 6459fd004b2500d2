-- Reference data the services need. Demo merchants are not seeded.

INSERT INTO "Country" VALUES (818, 'EG', 'Egypt', '20'), (434, 'LY', 'Libya', '218'), (48, 'BH', 'Bahrain', '973'), (288, 'GH', 'Ghana', '233');
INSERT INTO "State" VALUES (1, 818, 'Cairo'), (2, 818, 'Giza'), (3, 818, 'Alexandria'), (4, 434, 'Tripoli'), (5, 48, 'Capital');

INSERT INTO "Bank" VALUES (1, 'Demo Bank', true);
INSERT INTO "BankConfiguration" VALUES (1, true, false);

INSERT INTO "ExchangeRate" ("CurrencyCode", "Rate") VALUES ('USD', 48.250000), ('EUR', 52.100000);
INSERT INTO "AppVersion" ("ProductId", "VersionNo", "ForceUpdate") VALUES
  ('MerchantApp', '1.0.0', true), ('MerchantApp', '1.1.0', false), ('MerchantApp', '1.2.0', false);
INSERT INTO "ProductInfo" VALUES (1);

INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES
  ('TokenExpirationTimeLimit', NULL, '30'),
  ('RequestReplayTimeLimit', NULL, '10');

INSERT INTO "ErrorMessage" VALUES
  ('InvalidRequest', 'Invalid request', 'طلب غير صالح'),
  ('InternalServerError', 'An internal error occurred, please try again later', 'حدث خطأ داخلي، يرجى المحاولة لاحقا'),
  ('LoginFailed', 'Invalid user name or password', 'اسم المستخدم أو كلمة المرور غير صحيحة'),
  ('invalidLoginSession', 'Your session is invalid or has expired, please log in again', 'الجلسة غير صالحة أو منتهية، يرجى تسجيل الدخول مرة أخرى'),
  ('InvalidSecureHashValue', 'Invalid secure hash', 'قيمة التوقيع الآمن غير صحيحة');

-- The bank's admin user; password "Passw0rd!" (PBKDF2-SHA1, 1000 rounds, as stubs/WebMatrix.WebData stores it).
INSERT INTO "UserProfile" ("UserName", "UserType", "BankId") VALUES ('bankadmin', 'BankAdmin', 1);
INSERT INTO "webpages_Membership" VALUES ((SELECT "UserId" FROM "UserProfile" WHERE "UserName" = 'bankadmin'),
  'AQIDBAUGBwgJCgsMDQ4PEAoHS/2I1JtnHtdWgSa5zPTq4CmOiNsxcz8eQqoPb16b', now(), now(), true);
