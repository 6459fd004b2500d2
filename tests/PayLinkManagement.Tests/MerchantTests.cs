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
        private const string BankSecretKey = "demo-bank-secret-key";
        private const string TerminalSecretKey = "terminal-demo-secret";

        private static JObject GetBankGroups(string secureHash = null)
        {
            var fields = new Dictionary<string, string> { ["BankId"] = "1", ["DateTimeLocalTrxn"] = NewDateTimeLocalTrxn() };
            fields["SecureHash"] = secureHash ?? Sign(fields, BankSecretKey);
            return Post("GetBankGroupsCategoryCodesService", fields);
        }

        [Fact]
        public void GetBankGroupsCategoryCodes_lists_the_banks_groups_with_their_codes()
        {
            var res = GetBankGroups();
            Assert.True((bool)res["Success"], (string)res["Message"]);
            var retail = res["GroupCodes"].Single(g => (string)g["GroupName"] == "Retail");
            Assert.Equal(new[] { "Grocery Stores", "Eating Places and Restaurants", "Miscellaneous Retail Stores" }, retail["CategoryCodes"].Select(c => (string)c["CatName"]));
        }

        [Fact]
        public void GetBankGroupsCategoryCodes_refuses_a_bad_hash()
        {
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

        private static string[] WaitForMails(string text, int count)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("MAILDIR_PAYLINK") ?? "", "new");
            for (int i = 0; i < 40; i++)
            {
                var mails = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray() : new string[0];
                if (mails.Length >= count)
                {
                    return mails;
                }
                Thread.Sleep(250);
            }
            return new string[0];
        }

        [Fact]
        public void NewMerchantInquiry_mails_the_inquiry_with_its_files_and_thanks_the_applicant()
        {
            string email = "applicant" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@shop.example";
            var res = Post("NewMerchantInquiryService", new
            {
                Email = email, DateTimeLocalTrxn = NewDateTimeLocalTrxn(), FullName = "Mona Adel", BusinessName = "Corner Bakery",
                MerchantFiles = new[] { new { FileName = "licence.txt", FileContent = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("licence 42")) } }
            });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            var mails = WaitForMails(email, 2);
            Assert.Contains(mails, m => m.Contains("To: signup@paylink.example") && m.Contains("licence.txt") && m.Contains("Corner Bakery"));
            Assert.Contains(mails, m => m.Contains("To: " + email) && m.Contains("Thank you for your interest"));
        }

        [Fact]
        public void NewMerchantInquiry_without_an_email_is_refused()
        {
            var res = Post("NewMerchantInquiryService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn(), FullName = "No Mail" });
            Assert.False((bool)res["Success"]);
            Assert.EndsWith(":Invalid request", (string)res["Message"]);
        }

        [Fact]
        public void LBAnonymousSecureHash_accepts_a_hash_once()
        {
            var merchant = CreateMerchant();
            string date = NewDateTimeLocalTrxn();
            string hash = Sign(new Dictionary<string, string> { ["MerchantId"] = merchant.MerchantId, ["TerminalId"] = merchant.TerminalId, ["DateTimeLocalTrxn"] = date, ["Amount"] = "25" }, merchant.SecureKey);
            var requests = new Queue<JObject>(Enumerable.Range(0, 3).Select(i => merchant.Signed()));
            JObject Check(string anonymousHash)
            {
                var req = requests.Dequeue();
                req["SecureHashAnonymous"] = anonymousHash;
                req["TransactionDateAnonymous"] = date;
                req["Amount"] = 25;
                return Post("LBAnonymousSecureHashService", req);
            }

            Assert.Equal("Invalid anonymous secure hash", (string)Check("00" + hash.Substring(2))["Message"]);
            var first = Check(hash);
            Assert.True((bool)first["Success"], (string)first["Message"]);
            for (int i = 0; i < 40 && Scalar("select count(*) from \"AnonymousSecureHash\" where \"SecureHash\" = @h", ("h", hash)).ToString() == "0"; i++)
            {
                Thread.Sleep(250);
            }
            Assert.Equal("Request already executed", (string)Check(hash)["Message"]);
        }
    }
}
