-- Reference data the services need. Demo merchants are not seeded.

INSERT INTO "Country" VALUES (818, 'EG', 'Egypt', '20'), (434, 'LY', 'Libya', '218'), (48, 'BH', 'Bahrain', '973'), (288, 'GH', 'Ghana', '233');
INSERT INTO "State" VALUES (1, 818, 'Cairo'), (2, 818, 'Giza'), (3, 818, 'Alexandria'), (4, 434, 'Tripoli'), (5, 48, 'Capital');

INSERT INTO "Currency" VALUES (818, 'EGP', 'Egyptian Pound', 'جنيه مصري', 2), (840, 'USD', 'US Dollar', 'دولار أمريكي', 2),
  (978, 'EUR', 'Euro', 'يورو', 2), (434, 'LYD', 'Libyan Dinar', 'دينار ليبي', 3), (48, 'BHD', 'Bahraini Dinar', 'دينار بحريني', 3);
INSERT INTO "TerminalType" VALUES (101, 'StandAloneTerminal'), (102, 'LinkedTerminal'), (105, 'VPOS');

INSERT INTO "Bank" VALUES (1, 'Demo Bank', true);
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP", "MoMoPayTargetEnvironment", "APIUserId", "APIUserPassword")
  VALUES (20, 'MTN MoMo', 1, 2, 'http://127.0.0.1:8090/momo', 'sandbox', 'paylink-api-user', 'paylink-api-key');
INSERT INTO "BankConfiguration" ("BankId", "IsEcommerce", "IsPos", "IsMerchantApp", "AutoResetPassword") VALUES (1, true, false, true, true);

INSERT INTO "ExchangeRate" ("CurrencyCode", "Rate") VALUES ('USD', 48.250000), ('EUR', 52.100000);
INSERT INTO "AppVersion" ("ProductId", "VersionNo", "ForceUpdate") VALUES
  ('MerchantApp', '1.0.0', true), ('MerchantApp', '1.1.0', false), ('MerchantApp', '1.2.0', false);
INSERT INTO "ProductInfo" VALUES (1);

INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES
  ('TokenExpirationTimeLimit', NULL, '30'),
  ('RequestReplayTimeLimit', NULL, '10'),
  ('MisuseEnabledForAPI', NULL, 'true'),
  ('BlockUserForMaxNumberOfSuccessLoginTrials', NULL, '20'),
  ('TimeToBlockUserForMaxNumberOfSuccessLoginTrials', NULL, '5'),
  ('UsersNotLoginForPastDays', NULL, '90'),
  ('FirstTimeLoginDormantDuration', NULL, '30'),
  ('LoginTrialsNumber', NULL, '3'),
  ('TimeToVaildateUser', NULL, '30'),
  ('IsCheckMerchantApp', NULL, 'true'),
  ('MerchantAppName', 1, 'MerchantApp'),
  ('BraroNiaRoot', NULL, 'http://127.0.0.1:8080'),
  ('UserPasswordExpiryDay', NULL, '90'),
  ('ServicePaymentsEnabled', NULL, 'true'),
  ('CashEnabled', 1, 'true'),
  ('DefaultCurrency', 1, '818'),
  ('TahweelNetworkID', NULL, 'MEEZA');

INSERT INTO "SurveyQuestion" ("QuestionEn", "QuestionAr") VALUES
  ('How easy was it to take your first payment?', 'ما مدى سهولة تحصيل أول دفعة لك؟'),
  ('How likely are you to recommend the app to another merchant?', 'ما مدى احتمال أن توصي بالتطبيق لتاجر آخر؟'),
  ('Which payment method do your customers use most?', 'ما هي وسيلة الدفع الأكثر استخداما لدى عملائك؟');

INSERT INTO "ErrorMessage" VALUES
  ('InvalidRequest', 'Invalid request', 'طلب غير صالح'),
  ('InternalServerError', 'An internal error occurred, please try again later', 'حدث خطأ داخلي، يرجى المحاولة لاحقا'),
  ('LoginFailed', 'Invalid user name or password', 'اسم المستخدم أو كلمة المرور غير صحيحة'),
  ('invalidLoginSession', 'Your session is invalid or has expired, please log in again', 'الجلسة غير صالحة أو منتهية، يرجى تسجيل الدخول مرة أخرى'),
  ('InvalidSecureHashValue', 'Invalid secure hash', 'قيمة التوقيع الآمن غير صحيحة'),
  ('GeneralTechnicalError', 'A technical error occurred, please try again', 'حدث خطأ فني، يرجى المحاولة مرة أخرى'),
  ('UserNameIsIncorrect', 'User name or password is incorrect', 'اسم المستخدم أو كلمة المرور غير صحيحة'),
  ('UserBlocked', 'Your account is blocked, please contact your bank', 'تم إيقاف حسابك، يرجى التواصل مع البنك'),
  ('UserExpired', 'Your account has expired', 'انتهت صلاحية حسابك'),
  ('UserDormant', 'Your account is dormant, please contact your bank', 'حسابك خامل، يرجى التواصل مع البنك'),
  ('UserLocked', 'Your account is locked', 'حسابك مقفل'),
  ('LoginInvalidUserType', 'This user cannot log in to the merchant app', 'لا يمكن لهذا المستخدم الدخول إلى تطبيق التاجر'),
  ('TerminalsActiveFalse', 'The merchant''s terminals are not active', 'أجهزة التاجر غير مفعلة'),
  ('TerminalDisabled', 'The terminal is disabled', 'الجهاز معطل'),
  ('TerminalNotLinked', 'The terminal is not linked to a merchant', 'الجهاز غير مرتبط بتاجر'),
  ('NoTerminalAssigned', 'No terminal is assigned to this merchant', 'لا يوجد جهاز مخصص لهذا التاجر'),
  ('UnAuthorized', 'You are not authorized to use the merchant app', 'غير مصرح لك باستخدام تطبيق التاجر'),
  ('USER_IS_BLOCKED_MORE_THAN_NUUMBER_OF_TRIES', 'The user is blocked after too many failed tries', 'تم إيقاف المستخدم بعد محاولات فاشلة كثيرة'),
  ('InvalidOldPassword', 'The old password is incorrect', 'كلمة المرور القديمة غير صحيحة'),
  ('LoginFailedExceededTrialsNumber', 'Too many failed tries, your account is blocked', 'محاولات فاشلة كثيرة، تم إيقاف حسابك'),
  ('UserNotExist', 'The user does not exist', 'المستخدم غير موجود'),
  ('PMUserLocked', 'The user is locked', 'المستخدم مقفل'),
  ('PMUserInactive', 'The user is inactive', 'المستخدم غير مفعل'),
  ('PMUserPending', 'The user is pending approval', 'المستخدم في انتظار الموافقة'),
  ('PMUserDeleted', 'The user is deleted', 'المستخدم محذوف'),
  ('NotSupported', 'This is not supported for this user', 'هذه العملية غير مدعومة لهذا المستخدم'),
  ('TerminalsNotActve', 'The terminals are not active', 'الأجهزة غير مفعلة'),
  ('NotMerchantTerminalAvaible', 'The terminal has no merchant', 'لا يوجد تاجر مرتبط بالجهاز'),
  ('MerchantRequestAlreay_Exist', 'A request to reset your password is already open', 'يوجد طلب مفتوح لإعادة تعيين كلمة المرور'),
  ('MerchantNotExist', 'The merchant does not exist', 'التاجر غير موجود'),
  ('MerchantActiveTerminalNotFound', 'The merchant has no active terminal', 'لا يوجد جهاز مفعل للتاجر'),
  ('EmailOrPhoneNotIsCorrect', 'The e-mail or mobile number is not correct', 'البريد الإلكتروني أو رقم الهاتف غير صحيح'),
  ('CanOnlyResetEvery30Min', 'The password can only be reset once every 30 minutes', 'يمكن إعادة تعيين كلمة المرور مرة كل 30 دقيقة فقط'),
  ('PasswordUsedBefore', 'This password was used before, choose another', 'تم استخدام كلمة المرور هذه من قبل، اختر غيرها'),
  ('InvalidException', 'The request could not be completed', 'تعذر إتمام الطلب'),
  ('MISSING_REQUIRED_FIELDS', 'Required fields are missing', 'توجد حقول مطلوبة غير مدخلة'),
  ('BACKEND_ERROR', 'The service is not available now, please try again later', 'الخدمة غير متاحة الآن، يرجى المحاولة لاحقا');

INSERT INTO "NotificationMessage" VALUES
  ('ResetPasswordSubject', 'Your new password', 'كلمة المرور الجديدة'),
  ('ResetPasswordText', 'Dear {0}, your new password is {1}. Please change it when you log in.', 'عزيزي {0}، كلمة المرور الجديدة هي {1}. يرجى تغييرها عند تسجيل الدخول.');

INSERT INTO "MerchantRequestType" ("RequestName", "RequestNameAr") VALUES ('Forget Password', 'نسيت كلمة المرور'),
  ('Paper rolls request', 'طلب لفات الورق'), ('Broken terminal', 'ماكينة مكسورة'), ('Offline POS Temrinal', 'ماكينة غير متصلة'),
  ('Terminal problem', 'مشكلة فى الماكينة'), ('Payment problem', 'مشكلة في الدفع'), ('Settlement inquiry', 'استفسار عن التسوية'), ('Other', 'أخرى');
INSERT INTO "SupportTicketSeverityType" ("Name", "NameAr") VALUES ('Normal', 'عادي'), ('High', 'عالي');

-- The bank's admin user; password "Passw0rd!" (PBKDF2-SHA1, 1000 rounds, as stubs/WebMatrix.WebData stores it).
INSERT INTO "UserProfile" ("UserName", "UserType", "BankId", "Email") VALUES ('bankadmin', 'BankAdmin', 1, 'admin@bank.example');
INSERT INTO "webpages_Membership" VALUES ((SELECT "UserId" FROM "UserProfile" WHERE "UserName" = 'bankadmin'),
  'AQIDBAUGBwgJCgsMDQ4PEAoHS/2I1JtnHtdWgSa5zPTq4CmOiNsxcz8eQqoPb16b', now(), now(), true);

-- Payment-link orders (invoice cloud).
INSERT INTO "TerminalType" VALUES (103, 'PayLink'), (104, 'DigitalQR'), (106, 'PayLinkMOTO') ON CONFLICT DO NOTHING;
UPDATE "BankConfiguration" SET "IsEcommerce_NPG" = true, "YallaPay" = true WHERE "BankId" = 1;
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES
  ('BankURL', NULL, 'http://127.0.0.1:8080/PayLink'),
  ('ForceSendOrderNotificationToConsumer', NULL, 'false'),
  ('SendOrderNotificationToMerchant', NULL, 'true');
-- Merchants and terminals (issue 5): category codes, the bank's merchant groups, signing settings, texts.
INSERT INTO "MerchantCategoryCode" VALUES (4121, 'Taxicabs and Limousines'), (5411, 'Grocery Stores'), (5812, 'Eating Places and Restaurants'),
  (5999, 'Miscellaneous Retail Stores'), (8062, 'Hospitals');
INSERT INTO "GroupCategoryCodeAccounts" ("BankId", "GroupName", "SettlementCurrency", "InvoiceCloudEnable", "PayLinkEnabled") VALUES
  (1, 'Retail', 818, true, true), (1, 'Services', 818, false, false);
INSERT INTO "GroupCategoryCodeRelation" VALUES (1, 5411), (1, 5812), (1, 5999), (2, 4121), (2, 8062);
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES
  ('SecureHashEnabled', NULL, 'true'),
  ('BankSecretKey', 1, 'demo-bank-secret-key'),
  ('MailFrom', NULL, 'no-reply@paylink.example');
INSERT INTO "ErrorMessage" VALUES
  ('inavlidRequestFormat', 'The request format is invalid', 'صيغة الطلب غير صحيحة'),
  ('OperationFailure', 'The operation failed, please try again', 'فشلت العملية، يرجى المحاولة مرة أخرى'),
  ('InvalidRequestPayLink', 'Invalid PayLink request', 'طلب PayLink غير صالح'),
  ('INTERNAL_ERROR', 'An internal error occurred, please try again later', 'حدث خطأ داخلي، يرجى المحاولة لاحقا'),
  ('INVALID_PAYLINK_REQUEST', 'Invalid PayLink request', 'طلب PayLink غير صالح'),
  ('INVALID_REQUEST_USER_NOT_ALLOWED', 'Invalid request, or the user is not allowed', 'طلب غير صالح أو المستخدم غير مسموح له'),
  ('InvalidJSONPayLinkFormat', 'The request format is invalid', 'صيغة الطلب غير صحيحة'),
  ('RegisterTerminalUnhandledException', 'The terminal could not be registered', 'تعذر تسجيل الجهاز');
INSERT INTO "NotificationMessage" VALUES
  ('NewMerchantMailSubject', 'New merchant inquiry', 'طلب تاجر جديد'),
  ('NewMerchantThankMailSubject', 'Thank you for your interest', 'شكرا لاهتمامك'),
  ('NewMerchantThankMailBody', 'Thank you for your interest in PayLink. Our team will contact you soon.', 'شكرا لاهتمامك بخدمة PayLink. سيتواصل معك فريقنا قريبا.');
UPDATE "BankConfiguration" SET "IsRegisterMerchantWithoutApprovalPipeline" = true, "Ecommerce_ICS_IsMiGS" = true, "IsDigQR" = true,
  "DigQR_IsTahweel" = true, "DigQR_IsmVisa" = true, "mVisaBin" = '412345', "VPOSEnabled" = true, "USSD" = '*777#' WHERE "BankId" = 1;
INSERT INTO "BankHost" ("BankId", "HostType", "IsMaster") VALUES (1, 1, true), (1, 2, true), (1, 3, true);
-- The bank's merchant admin, who registers merchants and terminals; password "Passw0rd!".
INSERT INTO "UserProfile" ("UserName", "UserType", "BankId", "Email") VALUES ('merchantadmin', 'BankMerchantAdmin', 1, 'merchants@bank.example');
INSERT INTO "webpages_Membership" VALUES ((SELECT "UserId" FROM "UserProfile" WHERE "UserName" = 'merchantadmin'),
  'AQIDBAUGBwgJCgsMDQ4PEAoHS/2I1JtnHtdWgSa5zPTq4CmOiNsxcz8eQqoPb16b', now(), now(), true);
INSERT INTO "LoginTrial" ("UserId", "LastLoginDate") SELECT "UserId", now() FROM "UserProfile";
INSERT INTO "NotificationMessage" VALUES
  ('NewUserMailSubject', 'Your PayLink user', 'مستخدم PayLink الخاص بك'),
  ('NewUserMailBody', 'Dear {0}, your user name is {1} and your password is {2}. Please change it when you log in.',
   'عزيزي {0}، اسم المستخدم {1} وكلمة المرور {2}. يرجى تغييرها عند تسجيل الدخول.');
INSERT INTO "TransactionTypes" VALUES (1, 'Card Sale', 'بيع بالبطاقة', 1, false), (2, 'Card Refund', 'استرداد بالبطاقة', 1, true),
  (3, 'Card Capture', 'تحصيل بالبطاقة', 1, false), (4, 'Card Authorisation', 'تفويض بالبطاقة', 1, false);
INSERT INTO "ErrorMessage" VALUES
  ('PushedOrderIdNotFound', 'The pushed order was not found', 'لم يتم العثور على الطلب المرسل'),
  ('PushOrderExpired', 'The order has expired', 'انتهت صلاحية الطلب'),
  ('OrderNotExist', 'The order does not exist', 'الطلب غير موجود');
INSERT INTO "NotificationMessage" VALUES
  ('PushOrderCreated', 'You have a new payment order no. {0}', 'لديك طلب دفع جديد رقم {0}');
-- Other payment methods: the Apple Pay and loyalty-points hosts, and the bank's Apple Pay domains and points host.
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP", "TPEncryptionKey", "TPMerchantId", "TPMerchantName") VALUES
  (111, 'Apple Pay', 1, 111, 'http://127.0.0.1:8090/applepay', NULL, NULL, NULL),
  (113, 'Touch Points', 1, 113, 'http://127.0.0.1:8090/points', 'tp-demo-key', 'DEMOBANK01', 'Demo Bank Rewards');
UPDATE "BankConfiguration" SET "IsApplePay" = true, "DomainNames" = 'pay.demobank.example,checkout.demobank.example',
  "EncryptTo" = 'merchant.example.demobank.paylink', "PartnerMerchantName" = 'Demo Bank PayLink', "HostRefIdForPoints" = 113 WHERE "BankId" = 1;
-- Samsung Pay: the wallet host, and the CyberSource host of the bank's e-commerce order that serves it.
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP", "SamsungPaySDKJS") VALUES
  (112, 'Samsung Pay', 1, 112, 'http://127.0.0.1:8090/samsungpay', NULL),
  (114, 'CyberSource', 1, 114, 'http://127.0.0.1:8090/cybersource', 'http://127.0.0.1:8090/samsungpay/sdk/samsungpay_web_sdk.js');
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES ('LightboxURL', NULL, 'http://127.0.0.1:8080/Lightbox');
INSERT INTO "ErrorMessage" VALUES ('HostNotDefaultForBank', 'No payment host is set up for this merchant at the bank', 'لا توجد جهة دفع معرفة لهذا التاجر لدى البنك');
-- Card payments and 3-D Secure: the card switch, the Meeza gateway (NPS) and the 3-D Secure server (VPC3DS).
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP") VALUES
  (30, 'Card switch (NPG)', 1, 3, 'http://127.0.0.1:8090/npg'), (31, 'Meeza IPG', 1, 4, 'http://127.0.0.1:8090/meeza'),
  (32, '3-D Secure server', 1, 5, 'http://127.0.0.1:8090/3ds');
UPDATE "Bank" SET "HostsOrderEcommerce" = '{31,32,114}' WHERE "BankId" = 1;
UPDATE "BankConfiguration" SET "IsEcommerce_ICS" = true, "NPGECommerceAcquirerCode" = '600001' WHERE "BankId" = 1;
INSERT INTO "TransactionRoute" ("BankId", "IIN", "HostId") VALUES (1, '512345', 32);
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES
  ('Meeza3DSServerURL', NULL, 'http://127.0.0.1:8090/meeza/pay'),
  ('Meeza3DSSecretKey', NULL, 'meeza-demo-secret'),
  ('Meeza3DSClientId', NULL, 'paylink-client');
INSERT INTO "ErrorMessage" VALUES
  ('Meeza3DSSecureHashEmpty', 'The 3-D Secure result is not signed', 'نتيجة التحقق الآمن غير موقعة'),
  ('Meeza3DSSecureHashWrong', 'The signature of the 3-D Secure result is wrong', 'توقيع نتيجة التحقق الآمن غير صحيح'),
  ('Meeza3DSVerificationStatusFailed', 'The cardholder could not be verified', 'تعذر التحقق من حامل البطاقة');
INSERT INTO "TransactionTypes" VALUES (41, 'Cash Payment', 'دفع نقدي', 4, false), (39, 'Cash', 'نقدي', 4, false);
-- src/PayLinkManagement.cs: the MoMo host serves bank 1; the BENEFIT gateway; texts.
UPDATE "Host" SET "BankId" = 1 WHERE "HostRefId" = 20;
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP", "BankId") VALUES (40, 'BENEFIT', 1, 7, 'http://127.0.0.1:8090/benefit', 1);
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES ('PortalServiceURL', NULL, 'http://127.0.0.1:8080/');
INSERT INTO "ErrorMessage" VALUES
  ('NoAvailableOrder', 'There is no open order for this terminal', 'لا يوجد طلب مفتوح لهذا الجهاز'),
  ('ExceedingMaxAllowedLimit', 'The amount exceeds the allowed limit', 'المبلغ يتجاوز الحد المسموح به'),
  ('InvalidRequestError', 'Invalid request', 'طلب غير صالح'),
  ('UnexpectedError', 'An unexpected error occurred, please try again', 'حدث خطأ غير متوقع، يرجى المحاولة مرة أخرى');
-- QR and wallet
UPDATE "BankConfiguration" SET "EnableMomoQRGenerator" = true, "USSD" = '*170#' WHERE "BankId" = 1;
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES ('QrLightBoxUrl', NULL, 'http://127.0.0.1:8080/');
INSERT INTO "ErrorMessage" VALUES
  ('CommonMessagePartOne', 'The merchant or terminal is not active for this service', 'التاجر أو الجهاز غير مفعل لهذه الخدمة'),
  ('inactiveMerchantOrTerminal', 'The merchant or terminal is not active', 'التاجر أو الجهاز غير مفعل');
INSERT INTO "NotificationMessage" VALUES
  ('TipFeePlaceHolder', 'Tip', 'الإكرامية'),
  ('ConvenienceFeePlaceholder', 'Convenience fee', 'رسوم الخدمة'),
  ('MobileNumberPlaceHolder', 'Mobile number', 'رقم الهاتف المحمول'),
  ('LoyaltyPlaceHolder', 'Loyalty number', 'رقم الولاء'),
  ('CustomerLabelPlaceHolder', 'Customer label', 'بيان العميل'),
  ('PurposePlaceHolder', 'Purpose of payment', 'الغرض من الدفع'),
  ('BillNumberPlaceHolder', 'Bill number', 'رقم الفاتورة'),
  ('StorePlaceHolder', 'Store', 'المتجر'),
  ('ReferenceLabelPlaceHolder', 'Reference', 'المرجع'),
  ('TerminalLabelPlaceHolder', 'Terminal', 'الجهاز');
INSERT INTO "TransactionTypes" VALUES (7, 'Wallet Transfer', 'تحويل محفظة', 2, false) ON CONFLICT DO NOTHING;
INSERT INTO "Host" ("HostRefId", "HostName", "MessageType", "MessageFormat", "ServerIP") VALUES (10, 'UPG', 0, 8, 'http://127.0.0.1:8090/upg');
-- MoMo Pay payments and settlement: the MTN MoMo host serves bank 1; MTNRefund refunds by transfer to the customer,
-- MomoPayRefundTransfer through the refund API (a settled share by a request to pay from the sub-merchant).
UPDATE "Host" SET "BankId" = 1, "ManualCheckStatus" = true WHERE "HostRefId" = 20;
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES ('NotAllowedForPts', 1, 'false'), ('EnableTransferInsteadOfRefundAPI', 1, 'true'),
  ('EnableRefundAPIFirstThenTransfer', 1, 'false'), ('EnableMomoRefundUsingR2p', 1, 'false');
INSERT INTO "ErrorMessage" VALUES ('CombinationServerNeverReady', 'The MoMo server did not take the request, please try again later',
  'لم يقبل خادم MoMo الطلب، يرجى المحاولة لاحقاً');
-- Transaction history, receipts, reports and messages (issue 15).
INSERT INTO "TransactionResponse" VALUES ('0', 'Approved', 'مقبولة'), ('5', 'Do not honour', 'مرفوضة من البنك'),
  ('51', 'Insufficient funds', 'رصيد غير كاف'), ('54', 'Expired card', 'بطاقة منتهية الصلاحية');
INSERT INTO "SysConfiguration" ("Name", "BankId", "Value") VALUES ('EnableMultiRefundTransaction', NULL, 'true'),
  ('IsEnableOfflineRefundNPS', NULL, 'false'), ('MomoPayTransferAfterDeliveryDays', NULL, '3'),
  ('OrderPaymentENSMSTemplate', NULL, 'Dear {PayerName}, your payment of {TransactionAmount} was received. Ref {PaymentRefNumber}'),
  ('OrderPaymentARSMSTemplate', NULL, 'عزيزي {PayerName}، تم استلام دفعتك بمبلغ {TransactionAmount}. المرجع {PaymentRefNumber}'),
  ('OrderRequestENSMSTemplate', NULL, 'Dear {PayerName}, please pay {TransactionAmount}: {PayLink}'),
  ('OrderRequestARSMSTemplate', NULL, 'عزيزي {PayerName}، يرجى دفع {TransactionAmount}: {PayLink}'),
  ('TransactionSMSTemplate', NULL, 'Paid {CUR} {AMT} by card {CRD} at {MN} ({MID}) on {DT}, receipt {RN} {RL}'),
  ('OrderPaymentSubjectEmailTemplate', 1, 'Payment receipt {PaymentRefNumber}'),
  ('OrderPaymentBodyEmailTemplate', 1, 'Dear {PayerName}, you paid {TransactionAmount} to {Description}. Receipt number {PaymentRefNumber}. Your receipt: {PayLink}'),
  ('OrderRequestSubjectEmailTemplate', 1, 'Payment request of {TransactionAmount}'),
  ('OrderRequestBodyEmailTemplate', 1, 'Dear {PayerName}, please pay {TransactionAmount}: {PayLink} {Description}');
INSERT INTO "NotificationMessage" VALUES
  ('TransactionReceiptEmailSubject', 'Your receipt {0} from {1}', 'إيصالك {0} من {1}'),
  ('TransactionReceiptEmailBody', 'Dear customer, you paid {0} {1} to {2} on {3:dd/MM/yyyy HH:mm}. Receipt number {4}. Your receipt: {5}',
   'عزيزي العميل، دفعت {0} {1} إلى {2} بتاريخ {3:dd/MM/yyyy HH:mm}. رقم الإيصال {4}. إيصالك: {5}');
INSERT INTO "ErrorMessage" VALUES ('TransactionNotExist', 'No transactions were found', 'لم يتم العثور على معاملات');
-- Refunds (issue 14)
INSERT INTO "TransactionTypes" ("TransactionTypeId", "Name", "NameAr", "TransactionChannel", "IsRefund") VALUES
  (42, 'Wallet Payment', 'دفع بالمحفظة', 5, false), (43, 'Wallet Refund', 'استرداد إلى المحفظة', 5, true);
INSERT INTO "NotificationMessage" VALUES ('MerchantRefunded', 'You refunded {0} to {1}', 'قمت برد {0} إلى {1}'),
  ('MerchantReceivesRefund', 'You received a refund of {0} from {1}', 'استلمت استرداداً بمبلغ {0} من {1}');
INSERT INTO "ErrorMessage" VALUES ('ProcessorNotAvilable', 'Refunds are not allowed on this terminal', 'الاسترداد غير مسموح على هذه الطرفية'),
  ('InvalidPayoutProvider', 'The merchant or terminal is not active for this channel', 'التاجر أو الطرفية غير مفعل لهذه القناة');
