/*
 * Tests merchant and terminal services used by the bank back office and the pay page. A request is
 * signed by putting the hashed fields in a dictionary, signing them with Sign and a key, then
 * posting. For registration, extra fields are merged in after signing, so the hash covers only the
 * first fields. Registered turns a registration response into a TestMerchant whose returned key
 * signs its later requests. WaitForMails polls the mail directory for the messages the services
 * send.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Merchants and terminals: groups, merchant list, sign-up inquiry, anonymous hash, registration, pay page.</summary>
    public class MerchantTests
    {
        /// <summary>
        /// Key used to sign the bank's requests. RegisterMerchant can take another key to show that
        /// a wrong signature is refused.
        /// </summary>
        private const string BankSecretKey = "demo-bank-secret-key";
        /// <summary>
        /// Key for the merchant-list and pay-page requests, which are signed differently from the
        /// bank's.
        /// </summary>
        private const string TerminalSecretKey = "terminal-demo-secret";

        private static JObject GetBankGroups(string secureHash = null)
        {
            var fields = new Dictionary<string, string> { ["BankId"] = "1", ["DateTimeLocalTrxn"] = NewDateTimeLocalTrxn() };
            // The hash covers BankId and DateTimeLocalTrxn only. A given secureHash replaces the
            // computed one, so a test can send a bad hash.
            fields["SecureHash"] = secureHash ?? Sign(fields, BankSecretKey);
            return Post("GetBankGroupsCategoryCodesService", fields);
        }

        [Fact]
        public void GetBankGroupsCategoryCodes_lists_the_banks_groups_with_their_codes()
        {
            var res = GetBankGroups();
            Assert.True((bool)res["Success"], (string)res["Message"]);
            var retail = res["GroupCodes"].Single(g => (string)g["GroupName"] == "Retail");
            // The codes must come back in exactly this order, not just as a set.
            Assert.Equal(new[] { "Grocery Stores", "Eating Places and Restaurants", "Miscellaneous Retail Stores" }, retail["CategoryCodes"].Select(c => (string)c["CatName"]));
        }

        [Fact]
        public void GetBankGroupsCategoryCodes_refuses_a_bad_hash()
        {
            // A hash that doesn't match the fields gets the generic Invalid request message.
            var res = GetBankGroups("00AA");
            Assert.False((bool)res["Success"]);
            Assert.Equal("Invalid request", (string)res["Message"]);
        }

        [Fact]
        public void FetchAllMerchantData_lists_the_merchants()
        {
            var merchant = CreateMerchant();
            var fields = new Dictionary<string, string> { ["BankId"] = "1", ["DateTimeLocalTrxn"] = NewDateTimeLocalTrxn() };
            fields["SecureHash"] = Sign(fields, TerminalSecretKey);
            var res = Post("FetchAllMerchantDataService", fields);
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Contains(res["Merchants"], m => (string)m["MerchantId"] == merchant.MerchantId && (string)m["MerchantName"] == "Test Merchant " + merchant.MerchantId);
        }

        [Fact]
        public void FetchAllMerchantData_without_a_hash_names_the_missing_field_once()
        {
            var res = Post("FetchAllMerchantDataService", new { BankId = 1, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.False((bool)res["Success"]);
            // The message has the form Error ticket <id>:text. The number before the colon is the
            // ExceptionLog row that holds the full error.
            string ticket = ((string)res["Message"]).Split(':')[0].Replace("Error ticket ", "");
            // The logged message names SecureHash exactly once.
            Assert.Equal("Request fields required: SecureHash", Scalar("select \"Message\" from \"ExceptionLog\" where \"Id\" = @id", ("id", long.Parse(ticket))));
        }

        private static string[] WaitForMails(string text, int count)
        {
            // Reads the new subfolder of the directory named by MAILDIR_PAYLINK. When the variable
            // is unset, the path falls back to a relative folder named new.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("MAILDIR_PAYLINK") ?? "", "new");
            // Tries up to 40 times, 250 ms apart, about ten seconds. A file counts when its whole
            // text contains the search text.
            for (int i = 0; i < 40; i++)
            {
                var mails = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray() : new string[0];
                if (mails.Length >= count)
                {
                    return mails;
                }
                Thread.Sleep(250);
            }
            // Returns an empty array on timeout, so the caller's NotEmpty or Contains asserts fail
            // rather than this method throwing.
            return new string[0];
        }

        [Fact]
        public void NewMerchantInquiry_mails_the_inquiry_with_its_files_and_thanks_the_applicant()
        {
            // A fresh address for each run lets WaitForMails pick out only this test's two mails
            // in a shared directory.
            string email = "applicant" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@shop.example";
            var res = Post("NewMerchantInquiryService", new
            {
                Email = email, DateTimeLocalTrxn = NewDateTimeLocalTrxn(), FullName = "Mona Adel", BusinessName = "Corner Bakery",
                MerchantFiles = new[] { new { FileName = "licence.txt", FileContent = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("licence 42")) } }
            });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Expects two mails: the inquiry, with its file name, sent to the sign-up mailbox, and
            // a thank-you sent to the applicant.
            var mails = WaitForMails(email, 2);
            Assert.Contains(mails, m => m.Contains("To: signup@paylink.example") && m.Contains("licence.txt") && m.Contains("Corner Bakery"));
            Assert.Contains(mails, m => m.Contains("To: " + email) && m.Contains("Thank you for your interest"));
        }

        [Fact]
        public void NewMerchantInquiry_without_an_email_is_refused()
        {
            var res = Post("NewMerchantInquiryService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), FullName = "No Mail" });
            Assert.False((bool)res["Success"]);
            // Failure messages carry a prefix before the colon, so only the ending is compared.
            Assert.EndsWith(":Invalid request", (string)res["Message"]);
        }

        [Fact]
        public void LBAnonymousSecureHash_accepts_a_hash_once()
        {
            var merchant = CreateMerchant();
            // Signs merchant id, terminal id, date and amount 25 with the merchant's own key.
            // Check sends this as the anonymous hash alongside the merchant's normally signed
            // fields.
            string Hash(string date) => Sign(new Dictionary<string, string> { ["MerchantId"] = merchant.MerchantId, ["TerminalId"] = merchant.TerminalId, ["DateTimeLocalTrxn"] = date, ["Amount"] = "25" }, merchant.SecureKey);
            JObject Check(string anonymousHash, string date)
            {
                var req = merchant.Signed();
                req["SecureHashAnonymous"] = anonymousHash;
                req["TransactionDateAnonymous"] = date;
                req["Amount"] = 25;
                return Post("LBAnonymousSecureHashService", req);
            }

            string first = NewDateTimeLocalTrxn(), hash = Hash(first);
            // Changing only the first character gives a different hash: 0 becomes 1 and anything
            // else becomes 0, so the altered hash never equals the real one.
            Assert.Equal("Invalid anonymous secure hash", (string)Check((hash[0] == '0' ? "1" : "0") + hash.Substring(1), first)["Message"]);
            // The first date is reused so that its hash, once accepted here, can be shown as spent
            // after the loop. The five new dates test replay detection afresh each time.
            foreach (string date in new[] { first }.Concat(Enumerable.Range(0, 5).Select(i => NewDateTimeLocalTrxn())).ToList())
            {
                // The same request sent several times at once passes once.
                var together = Enumerable.Range(0, 4).AsParallel().WithDegreeOfParallelism(4).Select(i => Check(Hash(date), date)).ToList();
                // Of four identical requests sent in parallel, exactly one may succeed. The other
                // three must report the replay.
                Assert.Single(together, r => (bool)r["Success"]);
                Assert.All(together.Where(r => !(bool)r["Success"]), r => Assert.Equal("Request already executed", (string)r["Message"]));
            }
            // The hash for the first date was accepted inside the loop, so sending it again is
            // refused.
            Assert.Equal("Request already executed", (string)Check(hash, first)["Message"]);
        }
    
        /// <summary>
        /// Shared by all calls. Random is not thread-safe, so NewMobile locks it.
        /// </summary>
        private static readonly Random random = new Random();

        private static string NewMobile()
        {
            lock (random)
            {
                // Gives +2010 followed by eight digits, from 10000000 to 99999998, since Next
                // excludes its upper bound.
                return "+2010" + random.Next(10000000, 99999999);
            }
        }

        /// <summary>RegisterMerchantService as the bank's back office calls it, signed with the bank's secret key.</summary>
        private static JObject RegisterMerchant(Action<JObject> change = null, string admin = "merchantadmin", string bankKey = BankSecretKey)
        {
            // Only these four fields are signed. The rest are merged in afterwards, so neither
            // they nor a test's change affect the hash.
            var fields = new Dictionary<string, string> { ["BankId"] = "1", ["BankMerchantAdminUserName"] = admin, ["DateTimeLocalTrxn"] = NewDateTimeLocalTrxn(), ["MerchantName"] = "Nile Bakery" };
            var req = JObject.FromObject(fields);
            req["SecureHash"] = Sign(fields, bankKey);
            req.Merge(JObject.FromObject(new
            {
                FullName = "Omar Said", Address1 = "12 Tahrir Street", ContactPersonMobile = NewMobile(), Email = "owner@nile.example", CategoryCodeId = 5411,
                StateId = 1, CountryId = 818, SettlementAccountType = 1, AccountNumber = "EG120001", SettlementCurrency = 818, IsmVisaEnabled = true,
                MPGSEnabled = true, MPGSMerchantName = "nilebakery", MPGSUserName = "api", MPGSPassword = "s3cret", MPGSURL = "https://mpgs.example/api"
            }));
            // Runs after signing, so a test can remove or add fields and still reach the field
            // checks rather than fail the hash check.
            change?.Invoke(req);
            return Post("RegisterMerchantService", req);
        }

        private static TestMerchant Registered(JObject res)
        {
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The key from the response becomes the merchant's secure key, so every later Signed
            // request of this merchant depends on it.
            return new TestMerchant { MerchantId = (string)res["MerchantId"], TerminalId = (string)res["TerminalId"], SecureKey = (string)res["DecryptedMerchantSecureKey"] };
        }

        [Fact]
        public void RegisterMerchant_stores_the_merchant_with_its_encrypted_gateway_account_and_web_terminal()
        {
            var merchant = Registered(RegisterMerchant());
            // The stored key equals Rc4 of the returned one, and the gateway password is stored
            // the same way, so neither is kept as sent.
            Assert.Equal(Rc4(merchant.SecureKey), Scalar("select \"MerchantSecureKey\" from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId)));
            Assert.Equal(Rc4("s3cret"), Scalar("select a.\"Password\" from \"MPGSAccount\" a join \"Merchant\" m using (\"MerchantRefId\") where m.\"MerchantId\" = @m::numeric", ("m", merchant.MerchantId)));
            Assert.Equal(103, Scalar("select t.\"TerminalTypeId\" from \"Terminal\" t where t.\"TerminalId\" = @t::numeric", ("t", merchant.TerminalId)));
            // The welcome mail names the new merchant id as the user name.
            Assert.NotEmpty(WaitForMails("your user name is " + merchant.MerchantId, 1));
        }

        [Fact]
        public void RegisterMerchant_refuses_an_unknown_admin_a_bad_hash_and_a_missing_field()
        {
            // Each refusal changes one thing: an unknown admin, a wrong signing key, an admin
            // whose role may not register merchants, and a removed field.
            Assert.Equal("User not found", (string)RegisterMerchant(admin: "nobody")["Message"]);
            Assert.Equal("Invalid request", (string)RegisterMerchant(bankKey: "wrong-key")["Message"]);
            Assert.Equal("User role is not allowed to do this action", (string)RegisterMerchant(admin: "bankadmin")["Message"]);
            var missing = RegisterMerchant(r => r.Remove("FullName"));
            Assert.False((bool)missing["Success"]);
            // FullName was removed after signing, so the hash still passes and the field check
            // names the missing field.
            Assert.Equal("Request fields required: FullName", (string)missing["Message"]);
        }

        [Fact]
        public void RegisterMerchant_keeps_the_MoMoPay_number_and_takes_a_merchant_id_of_no_MoMoPay_master()
        {
            string momoMobile = NewMobile();
            var merchant = Registered(RegisterMerchant(r => { r["IsMoMoPay"] = true; r["MoMoPayMobileNumber"] = momoMobile; }));
            Assert.Equal(momoMobile, Scalar("select a.\"MomoPayMobileNumber\" from \"MomoPayAccount\" a join \"Merchant\" m on m.\"MomoPayAccountId\" = a.\"Id\" where m.\"MerchantId\" = @m::numeric", ("m", merchant.MerchantId)));
            // Passes the id of a merchant made by CreateMerchant, and Registered asserts that the
            // registration succeeds.
            Registered(RegisterMerchant(r => r["MerchantId"] = CreateMerchant().MerchantId));
        }

        [Fact]
        public void RegisterMerchant_in_a_group_with_a_CyberSource_account_stores_it_under_the_bank()
        {
            var master = CreateMerchant();
            // One statement inserts the gateway account for bank 1, linked to the master
            // merchant's ref id, then inserts a group that points at it, and returns the group id.
            var groupId = Scalar("with a as (insert into \"CyberSourceAccount\" (\"MerchantRefId\", \"BankId\", \"MerchantId\", \"BankHostId\") values (@r, 1, 'cs-master', 3) returning \"Id\")"
                + " insert into \"GroupCategoryCodeAccounts\" (\"BankId\", \"GroupName\", \"SettlementCurrency\", \"CyberSourceAccountId\") select 1, 'CyberSource group', 818, \"Id\" from a returning \"Id\"",
                ("r", MerchantRefId(master)));
            var merchant = Registered(RegisterMerchant(r => r["GroupId"] = (int)groupId));
            // The new merchant's own account row, found through its MerchantRefId, must carry bank
            // 1.
            Assert.Equal(1, Scalar("select a.\"BankId\" from \"CyberSourceAccount\" a join \"Merchant\" m using (\"MerchantRefId\") where m.\"MerchantId\" = @m::numeric", ("m", merchant.MerchantId)));
        }

        [Fact]
        public void RegisterTerminal_registers_a_digital_QR_terminal_with_its_user()
        {
            var merchant = Registered(RegisterMerchant());
            string mobile = NewMobile(), date = NewDateTimeLocalTrxn();
            // These are the fields the hash covers, with ClientId as an empty string. The posted
            // body adds the merchant and user details outside the hash.
            var fields = new Dictionary<string, string> { ["BankMerchantAdminUserName"] = "merchantadmin", ["DateTimeLocalTrxn"] = date, ["TerminalName"] = "QR " + mobile, ["TerminalType"] = "2", ["ClientId"] = "" };
            var res = Post("RegisterTerminalService", new
            {
                BankMerchantAdminUserName = "merchantadmin", DateTimeLocalTrxn = date, TerminalName = "QR " + mobile, TerminalType = 2, SecureHash = Sign(fields, "SECURE_HASH_KEY_PLACEHOLDER"),
                merchant.MerchantId, mVisaEnabled = true, UserNameType = "1", UserFullName = "Sara Ali", UserMobileNumber = mobile, UserEmail = "sara@nile.example", NotificationMethod = "2"
            });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(merchant.MerchantId, (string)res["PrimaryMerchantId"]);
            // The terminal user name is the mobile number without its leading plus sign.
            Assert.Equal(mobile.TrimStart('+'), (string)res["TerminalUserName"]);
            Assert.Equal(104, Scalar("select \"TerminalTypeId\" from \"Terminal\" where \"TerminalId\" = @t", ("t", (decimal)res["TerminalId"])));
            Assert.NotEmpty(WaitForMails("your user name is " + mobile.TrimStart('+'), 1));
        }

        [Fact]
        public void A_registered_user_who_never_logged_in_counts_a_wrong_PIN_and_old_password()
        {
            var merchant = Registered(RegisterMerchant());
            // A registered merchant's user name is its merchant id.
            var userId = Scalar("select \"UserId\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.MerchantId));
            var pin = Post("CheckOnlinePinService", Signed(merchant, new { UserName = merchant.MerchantId, Password = Encrypt3Des("000000", "YOUR_3DES_KEY_HERE") }));
            Assert.Equal("Invalid user name or password", (string)pin["Message"]);
            var res = Post("ForceUpdatePasswordService", Signed(merchant, new { UserId = userId, OldPassword = Encrypt3Des("Wrong-1", "<3DES_PASSWORD_KEY>"),
                NewPassword = Encrypt3Des("384917", "<3DES_PASSWORD_KEY>") }));
            Assert.Equal("The old password is incorrect", (string)res["Message"]);
            // The wrong PIN and the wrong old password add to the same trial row, giving 2 for a
            // user who never logged in.
            Assert.Equal(2, Scalar("select \"TrialCount\" from \"LoginTrial\" where \"UserId\" = @u", ("u", userId)));
        }

        [Fact]
        public void FetchMerchantDetails_gives_the_pay_page_a_registered_merchants_capabilities()
        {
            var merchant = Registered(RegisterMerchant());
            // The pay-page hash covers the two card-acceptor fields, which carry the merchant id
            // and terminal id.
            var fields = new Dictionary<string, string> { ["CardAcceptorIDcode"] = merchant.MerchantId, ["CardAcceptorTerminalID"] = merchant.TerminalId };
            var res = Post("FetchMerchantDetailsService", new { merchant.MerchantId, merchant.TerminalId, SecureHash = Sign(fields, TerminalSecretKey) });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("Nile Bakery", (string)res["MerchantName"]);
            Assert.True((bool)res["IsCard"]);
            Assert.True((bool)res["IsMPGS"]);
            // The address is Address1 followed by a hyphen and a part not sent in the request.
            Assert.Equal("12 Tahrir Street-Cairo", (string)res["Address"]);
            Assert.Equal(818, (int)res["DefaultCurrency"]);
            // A bad hash fails with a prefixed message ending in Invalid PayLink request.
            Assert.EndsWith(":Invalid PayLink request", (string)Post("FetchMerchantDetailsService", new { merchant.MerchantId, merchant.TerminalId, SecureHash = "00" })["Message"]);
        }

        [Fact]
        public void CheckPaymentMethod_answers_a_registered_merchant_signing_with_its_returned_key()
        {
            var merchant = Registered(RegisterMerchant());
            // The request is signed with the key returned at registration, so success shows that
            // key matches the stored encrypted one.
            var res = Post("CheckPaymentMethodService", merchant.Signed());
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(3, (int)res["PaymentMethod"]);
            Assert.Equal(merchant.SecureKey, (string)res["MerchantSecureKey"]);
            Assert.Equal("818", (string)res["MerchantCurrency"]);
            Assert.True((bool)res["IsValidPayByCardFromWeb"]);
        }
    }
}
