/*
 * Tests each service of the pay-link module against the stub hosts: invoice lookup, cash OTP by
 * SMS, currencies, MoMo Pay account register and login, MoMo Pay light registration, the Benefit
 * payment page, push orders and cash payment. InvoiceMerchant and the Benefit test prepare
 * database rows and stub accounts before calling a service. The static constructor sets the
 * AES-GCM key before any test runs, so that encrypted fields match what the service decrypts. The
 * success cases assert on returned fields, and the failure cases assert on the exact message text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLRANEX.Security;
using System;
using System.Net.Http;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>The nine services of src/PayLinkManagement.cs.</summary>
    public class PayLinkManagementTests
    {
        /// <summary>
        /// A static constructor runs before the first test of the class, so AesGcm256.encrypt
        /// already sees the key.
        /// </summary>
        static PayLinkManagementTests()
        {
            // The AesGcm256Key of web/Web.config, so that the test encrypts as the merchant's client does.
            Environment.SetEnvironmentVariable("PAYLINK_AESGCM256_KEY", "Q+KPYBLfNDG0uhD3CbSnpxObJ1wImn7+FTJ2pZO8pck=");
        }

        private static TestMerchant InvoiceMerchant()
        {
            // Marks the merchant as an invoice-cloud merchant and registers it with the cloud stub
            // using a balance of 100. The mobile number is '2012' followed by the merchant id, and
            // the OTP test reads SMS sent to that number.
            var merchant = CreateMerchant();
            Scalar("update \"Merchant\" set \"IsInvoiceCloud\" = true where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            Cloud("merchant", new { merchant.MerchantId, Balance = 100, Mobile = "2012" + merchant.MerchantId, Email = merchant.UserName + "@shop.example" });
            return merchant;
        }

        [Fact]
        public void GetLocalInvoice_shows_the_merchants_own_invoice()
        {
            var merchant = InvoiceMerchant();
            // Creates a local service at the cloud stub and returns its id, which the invoice
            // needs.
            int service = (int)Cloud("service", new { Category = "Local", Biller = "Own", Name = "Own invoices" })["ServiceId"];
            // The invoice number is '7' followed by the merchant id. It is all digits, so it
            // parses as the long InvoiceId.
            string number = "7" + merchant.MerchantId;
            Cloud("invoice", new { ServiceId = service, InvoiceNo = number, merchant.MerchantId, Account = "C-1", AccountName = "Sara Adel", InvoiceAmount = 40m, AllowPartialPayment = true });
            var res = TerminalCall("GetLocalInvoiceService", merchant, new { InvoiceId = long.Parse(number) });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Sara Adel", (string)res["AccountName"]);
            Assert.Equal(40m, (decimal)res["Amount"]);
            Assert.Equal(818, (int)res["CurrencyCode"]);

            // Invoice 99 is not registered for this merchant.
            Assert.Equal("Invoice not found", (string)TerminalCall("GetLocalInvoiceService", merchant, new { InvoiceId = 99 })["Message"]);
            // A merchant that was never marked for the invoice cloud is refused before the invoice
            // is looked up.
            Assert.Equal("The merchant is not registered with the invoice cloud", (string)TerminalCall("GetLocalInvoiceService", CreateMerchant(), new { InvoiceId = 99 })["Message"]);
        }

        [Fact]
        public void GenerateMerchantCashOTP_sends_the_code_by_SMS_and_refuses_an_unknown_OTP_type()
        {
            var merchant = InvoiceMerchant();
            // OTP type 1 is accepted, and the code is sent by SMS to the mobile registered at the
            // cloud.
            var res = TerminalCall("GenerateMerchantCashOTPService", merchant, new { Amount = 25m, OtpType = 1 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Reads the messages that the SMS stub holds for the merchant's mobile. The newest one
            // is last.
            var sms = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/sms/messages?mobile=2012" + merchant.MerchantId).Result);
            Assert.StartsWith("Your code to take 25", (string)sms.Last["Text"]);

            // OTP type 5 is not an accepted type.
            Assert.Equal("Invalid OTP type", (string)TerminalCall("GenerateMerchantCashOTPService", merchant, new { Amount = 25m, OtpType = 5 })["Message"]);
        }

        [Fact]
        public void GetCurrencies_lists_the_currencies_anonymously()
        {
            // An empty body with no credentials is enough for the currency list.
            var res = Post("GetCurrenciesService", new { });
            Assert.True((bool)res["Success"]);
            // Currency id 818 is listed with the code EGP.
            Assert.Contains(res["CurrencyList"], c => (int)c["Id"] == 818 && (string)c["Code"] == "EGP");
        }

        [Fact]
        public void MOMOPayRegisterAccount_registers_a_strong_password_once_at_the_identity_server()
        {
            // A random seven-digit suffix gives each run a new user name.
            string mobile = "23320" + new Random().Next(1000000, 9999999);
            // Registration takes the password encrypted with AES-GCM, while login below takes it
            // as ClearPassword.
            var res = Post("MOMOPayRegisterAccountService", new { UserName = mobile, Password = AesGcm256.encrypt("Reg#Momo2026"), RoleType = 1 });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Merchant", (string)res["Role"]);
            Assert.True((bool)Post("MOMOPayLoginAccountService", new { UserName = mobile, ClearPassword = "Reg#Momo2026" })["Success"]);

            // The same user name cannot be registered twice.
            Assert.Equal("The user is already registered", (string)Post("MOMOPayRegisterAccountService", new { UserName = mobile, ClearPassword = "Reg#Momo2026", RoleType = 1 })["Message"]);
            // A weak password is refused.
            Assert.False((bool)Post("MOMOPayRegisterAccountService", new { UserName = mobile + "1", ClearPassword = "weak", RoleType = 1 })["Success"]);
        }

        [Fact]
        public void MoMoPayRegister_starts_a_light_registration_under_a_master_merchant_only()
        {
            var master = CreateMerchant();
            // Only a MoMo account with IsMaster true lets its merchant start a light registration.
            var account = Scalar("insert into \"MomoPayAccount\" (\"BankId\", \"MomoPayMobileNumber\", \"IsMaster\") values (1, '23324' || @m, true) returning \"Id\"", ("m", master.MerchantId));
            Scalar("update \"Merchant\" set \"IsMoMoPay\" = true, \"MomoPayAccountId\" = @a where \"MerchantId\" = @m::numeric", ("a", account), ("m", master.MerchantId));
            string mobile = "23355" + master.MerchantId;
            var res = TerminalCall("MoMoPayRegisterService", master, new { MobileNumber = mobile, CallBackURL = "http://127.0.0.1/registered" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The registration is queued as a callback row of type 8 and status 0, keyed by the
            // returned reference.
            Assert.Equal(mobile, Scalar("select \"MobileNumber\" from \"MomoPayCallBackRequest\" where \"IdGuid\" = @g and \"CallBackType\" = 8 and \"CallBackStatus\" = 0",
                ("g", Guid.Parse((string)res["ReferenceNumber"]))));

            // A merchant without a master MoMo account is refused.
            Assert.Equal("Invalid merchant", (string)TerminalCall("MoMoPayRegisterService", CreateMerchant(), new { MobileNumber = mobile })["Message"]);
        }

        [Fact]
        public void PayByBenefit_gets_the_payment_page_at_the_merchants_tranportal_account_and_is_refused_a_wrong_password()
        {
            var merchant = CreateMerchant();
            string key = Guid.NewGuid().ToString("N");
            // Sets up the tranportal account at the Benefit stub with the same id, password, key
            // and IV that the database row will hold.
            new HttpClient().PostAsync("http://127.0.0.1:8090/benefit/setup/account", new StringContent(JsonConvert.SerializeObject(
                new { Id = "tp-" + merchant.MerchantId, Password = "tp-secret", ResourceKey = key, IV = "PGKEYENCDECIVSPC" }))).Result.EnsureSuccessStatusCode();
            // Values are written in the table's column order, and each stored field passes through
            // Rc4.
            Scalar("insert into \"BenefitAccount\" values (@r, @id, @pw, @key, @url, @iv)", ("r", MerchantRefId(merchant)), ("id", Rc4("tp-" + merchant.MerchantId)),
                ("pw", Rc4("tp-secret")), ("key", Rc4(key)), ("url", Rc4("http://127.0.0.1:8090/benefit/payment/API/hosted.htm")), ("iv", Rc4("PGKEYENCDECIVSPC")));
            // Gives the merchant a balance row for the payment service to read.
            Scalar("insert into \"AMSBalance\" (\"MerchantRefId\", \"Balance\") values (@r, 100000)", ("r", MerchantRefId(merchant)));
            var res = TerminalCall("PayByBenefitService", merchant, new { AmountTrxn = "12.500", Currency = "48", OrderId = "ORD-1", MerchantReference = "INV-9" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Status "1" means the payment page was created, and Result holds its link.
            Assert.Equal("1", (string)res["Status"]);
            Assert.StartsWith("http://127.0.0.1:8090/benefit/pay?PaymentID=", (string)res["Result"]);

            res = TerminalCall("PayByBenefitService", merchant, new { AmountTrxn = "0", Currency = "48", OrderId = "ORD-2" });
            // A zero amount fails with Status "2", and the reason is in ErrorText and not in
            // Message.
            Assert.Equal("2", (string)res["Status"]);
            Assert.Equal("Invalid amount", (string)res["ErrorText"]);

            // A stored password that differs from the stub's makes the tranportal call fail.
            Scalar("update \"BenefitAccount\" set \"Password\" = @pw where \"MerchantRefId\" = @r", ("pw", Rc4("wrong")), ("r", MerchantRefId(merchant)));
            res = TerminalCall("PayByBenefitService", merchant, new { AmountTrxn = "12.500", Currency = "48", OrderId = "ORD-3" });
            Assert.Equal("2", (string)res["Status"]);
            Assert.Equal("Invalid tranportal password", (string)res["ErrorText"]);
        }

        [Fact]
        public void LastPushOrder_and_PushOrderStatus_read_the_terminals_orders()
        {
            var merchant = CreateMerchant();
            // A new terminal has no open push order.
            Assert.Equal("There is no open order for this terminal", (string)TerminalCall("LastPushOrderService", merchant, new { })["Message"]);
            var order = TerminalCall("PushPaymentOrderService", merchant, new { AmountTrxn = 75.25m, Currency = 818, MerchantReference = "INV-7", MobileNumber = "201001234567" });
            Assert.True((bool)order["Success"], (string)order["Message"]);

            var last = TerminalCall("LastPushOrderService", merchant, new { });
            // The last push order of the terminal is the one just created.
            Assert.Equal((long)order["OrderId"], (long)last["OrderId"]);
            Assert.Equal("INV-7", (string)last["MerchantReference"]);
            var status = TerminalCall("PushOrderStatusService", merchant, new { OrderId = (long)order["OrderId"] });
            Assert.True((bool)status["Success"]);
            Assert.Equal(75.25m, (decimal)status["AmountTrxn"]);
            // Another merchant's terminal cannot read the status of this order.
            Assert.False((bool)TerminalCall("PushOrderStatusService", CreateMerchant(), new { OrderId = (long)order["OrderId"] })["Success"]);
        }

        [Fact]
        public void PayByCash_stores_an_approved_cash_transaction()
        {
            var merchant = CreateMerchant();
            var res = TerminalCall("PayByCashService", merchant, new { AmountTrxn = 2500, CurrencyCodeTrxn = 818, MerchantReference = "CASH-1" });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // A cash payment is approved at once, with no host involved.
            Assert.Equal("Approved", (string)res["Message"]);
            // The stored amount equals the AmountTrxn that was sent.
            Assert.Equal(2500m, Scalar("select \"Amount\" from \"Transaction\" where \"ID\" = @id and \"MerchantReference\" = 'CASH-1'", ("id", (long)res["SystemReference"])));
            // A refund push order can point at the cash transaction through OriginalTxnId.
            var refundOrder = TerminalCall("PushPaymentOrderService", merchant, new { AmountTrxn = 10, Currency = 818, TxnType = "Refund", OriginalTxnId = (long)res["SystemReference"] });
            Assert.True((bool)refundOrder["Success"], (string)refundOrder["Message"]);

            // A zero amount is refused as an invalid request.
            Assert.Equal("Invalid request", (string)TerminalCall("PayByCashService", merchant, new { AmountTrxn = 0 })["Message"]);
        }
    }
}
