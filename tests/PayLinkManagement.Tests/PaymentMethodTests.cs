/*
 * Exercises the server's wallet, card-tokenization and loyalty-points endpoints end to end over
 * HTTP, using a fresh merchant from CreateMerchant in every test. Most tests first check the
 * refusal a merchant gets without the matching account. Each then uses Scalar to insert the
 * account row and link it from the Merchant row in the same statement, and calls the endpoint
 * again. The reply is checked both directly and through what reached the local payment services'
 * inspection endpoints or the database. The order matters: the account must be seeded before the
 * call that needs it, and service results are read back only after the endpoint call returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Apple Pay sessions, Samsung Pay, card tokenization and loyalty points, through their stand-ins.</summary>
    public class PaymentMethodTests
    {
        /// <summary>
        /// Builds a merchant that can tokenize and opens a customer session for it. The card-saving
        /// calls are authenticated with the key that is generated here and returned through apiKey.
        /// The session reply goes back unchecked, so each caller decides whether Success must be
        /// true.
        /// </summary>
        private static JObject TokenizedMerchant(out TestMerchant merchant, out string apiKey)
        {
            merchant = CreateMerchant();
            // The "N" format gives 32 hex digits without dashes, so each run gets a new key that
            // no other merchant's account shares.
            apiKey = Guid.NewGuid().ToString("N");
            // The CTE inserts the account, and the update links it through the returned Id. Flag
            // and link are set together, so there is never a flagged merchant without an account.
            // The @m::numeric cast lets the MerchantId parameter be compared with the numeric
            // column.
            Scalar("with a as (insert into \"TokenizationAccount\" (\"ApiKey\") values (@k) returning \"Id\")"
                + " update \"Merchant\" set \"IsTokenized\" = true, \"TokenizationAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric", ("k", apiKey), ("m", merchant.MerchantId));
            // The session is requested for customer "cust-1" with amount 250. The tests that list
            // cards use the same customer and amount.
            return Post("TokenizationGetSessionForCustomerService", Signed(merchant, new { CustomerId = "cust-1", Amount = 250 }));
        }

        [Fact]
        public void A_card_saved_in_a_customer_session_is_listed_for_that_customer()
        {
            // The test stops here with the server's message if the session could not be opened,
            // because every later call needs SessionId.
            var session = TokenizedMerchant(out var merchant, out var apiKey);
            Assert.True((bool)session["Success"], (string)session["Message"]);
            string sessionId = (string)session["SessionId"];

            // The card is saved by calling the tokenization service directly rather than a signed
            // merchant request. The only credential is the ApiKey header, which must equal the key
            // stored in TokenizationAccount.
            var save = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8090/tokenization/Token/SaveCard")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { SessionId = sessionId, CardNumber = "4111111111111111" }), Encoding.UTF8, "application/json")
            };
            save.Headers.Add("ApiKey", apiKey);
            // The raw response is read synchronously and parsed, and only its Success flag is
            // checked. A non-JSON error body would make JObject.Parse throw and fail the test.
            Assert.True((bool)JObject.Parse(new HttpClient().SendAsync(save).Result.Content.ReadAsStringAsync().Result)["Success"]);

            // The card list is fetched with the same customer, session and amount the session was
            // opened with.
            var cards = Post("TokenizationGetAllCardsForCustomerService", Signed(merchant, new { CustomerId = "cust-1", SessionId = sessionId, Amount = 250 }));
            Assert.True((bool)cards["Success"], (string)cards["Message"]);
            // Single fails unless exactly one card is listed. The display name keeps the first six
            // and last four digits of the 16-digit number and stars the middle six, so
            // 4111111111111111 becomes 411111******1111.
            Assert.Equal("411111******1111", (string)cards["cardsLists"].Single()["DisplayName"]);
            // The same session queried for another customer returns an empty list, showing that
            // saved cards are scoped to the customer and not only to the session.
            Assert.Empty(Post("TokenizationGetAllCardsForCustomerService", Signed(merchant, new { CustomerId = "cust-2", SessionId = sessionId, Amount = 250 }))["cardsLists"]);
        }

        [Fact]
        public void Saved_cards_need_a_signed_request_with_the_customer_and_amount()
        {
            TokenizedMerchant(out var merchant, out _);
            // Amount 0 is reported as missing alongside the absent CustomerId, so a zero amount
            // counts as not supplied.
            Assert.Equal("Request fields required: CustomerId,Amount",
                (string)Post("TokenizationGetSessionForCustomerService", Signed(merchant, new { Amount = 0 }))["Message"]);
            // This call uses Basic authentication with the merchant's user name instead of a
            // Signed body, so the body carries its own DateTimeLocalTrxn.
            var byUser = Post("TokenizationGetAllCardsForCustomerService", new { CustomerId = "cust-1", SessionId = "s", Amount = 1, DateTimeLocalTrxn = NewDateTimeLocalTrxn() },
                Basic(merchant.UserName));
            // The card list refuses user-authenticated calls even for a valid, tokenized merchant.
            Assert.Equal("Not authorized", (string)byUser["Message"]);
        }

        [Fact]
        public void A_merchant_without_a_tokenization_account_gets_no_session()
        {
            // A plain merchant has no TokenizationAccount. The failure comes back as an "Error
            // ticket" message rather than a specific validation text, so only the prefix is
            // checked.
            var res = Post("TokenizationGetSessionForCustomerService", Signed(CreateMerchant(), new { CustomerId = "cust-1", Amount = 10 }));
            Assert.False((bool)res["Success"]);
            Assert.StartsWith("Error ticket", (string)res["Message"]);
        }

        [Fact]
        public void Points_OTP_is_issued_for_the_amount_with_the_tip()
        {
            var merchant = CreateMerchant();
            // The expiry is two years ahead in yyMM form, so the card is never expired on the day
            // the test runs. Amount and tip are sent as strings.
            var request = new { PAN = "5078031234567890", CardHolderName = "Mona Adel", DateExpiration = DateTime.Today.AddYears(2).ToString("yyMM"), AmountTrxn = "1500", TipAmount = "200" };
            // This call is made before any TouchPointAccount exists, so it must be refused with
            // the points-account message.
            Assert.Equal("The merchant has no points account", (string)Post("GenerateOTPForPointService", Signed(merchant, request))["Message"]);

            // Seeds the points account with sub-merchant id and name built from the merchant id,
            // and links it from the Merchant row in the same statement.
            Scalar("with a as (insert into \"TouchPointAccount\" (\"SubMerchantId\", \"SubMerchantName\") values ('SUB' || @m, 'Shop ' || @m) returning \"Id\")"
                + " update \"Merchant\" set \"IsTouchPoint\" = true, \"TouchPointAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            var res = Post("GenerateOTPForPointService", Signed(merchant, request));
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The points service is queried by the OTPRequestId from the reply to see what was
            // actually requested there.
            var otp = JObject.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/points/otps?requestId=" + res["OTPRequestId"]).Result);
            // The OTP is issued for amount plus tip: "1500" + "200" gives 1700.
            Assert.Equal(1700, (long)otp["amount"]);
            Assert.Equal((string)res["OTPReferenceNumber"], (string)otp["otpReferenceNumber"]);
            // Finds the communication-log row whose response mentions this request id and asserts
            // that the full PAN does not appear in the logged request text.
            Assert.DoesNotContain("5078031234567890", (string)Scalar("select \"InternalRequest\" from \"CommunicationLog\" where \"InternalResponse\" like '%' || @r || '%'", ("r", (string)res["OTPRequestId"])));

            // The request is rebuilt with amount "0" and no tip, and the amount check rejects it.
            Assert.Equal("Invalid amount", (string)Post("GenerateOTPForPointService", Signed(merchant, new { request.PAN, request.CardHolderName, request.DateExpiration, AmountTrxn = "0" }))["Message"]);
        }

        [Fact]
        public void Apple_Pay_session_is_opened_for_the_merchant_on_the_bank_domain()
        {
            var merchant = CreateMerchant();
            // An empty signed body is enough to reach the enablement check, which fails before the
            // account exists.
            Assert.Equal("Apple Pay is not enabled for the merchant", (string)Post("ApplePayStartSessionService", Signed(merchant, new { }))["Message"]);

            // The account's identifier is "merchant." followed by the merchant id, and IsApplePay
            // plus the account link are set in one statement.
            Scalar("with a as (insert into \"ApplePayAccount\" (\"InternalMerchantIdentifier\") values ('merchant.' || @m) returning \"Id\")"
                + " update \"Merchant\" set \"IsApplePay\" = true, \"ApplePayAccountId\" = (select \"Id\" from a) where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            var first = Post("ApplePayStartSessionService", Signed(merchant, new { }));
            Assert.True((bool)first["Success"], (string)first["Message"]);
            // Domain and display name are not taken from the rows inserted above; the test expects
            // these fixed values for this merchant.
            Assert.Equal("pay.demobank.example", (string)first["domainName"]);
            Assert.Equal("Demo Bank PayLink", (string)first["displayName"]);
            // The session must expire after the timestamp it was issued with.
            Assert.True((long)first["expiresAt"] > (long)first["epochTimestamp"]);
            var second = Post("ApplePayStartSessionService", Signed(merchant, new { }));
            // Two sessions for one merchant share the merchant identifier but each gets its own
            // session identifier.
            Assert.Equal((string)first["merchantIdentifier"], (string)second["merchantIdentifier"]);
            Assert.NotEqual((string)first["merchantSessionIdentifier"], (string)second["merchantSessionIdentifier"]);
        }

        [Fact]
        public void Samsung_Pay_transaction_is_created_and_kept_pending_for_the_wallet_page()
        {
            var merchant = CreateMerchant();
            // A decimal amount with a fractional part, so the pass-through check below also covers
            // the fraction.
            var request = new { AmountTrxn = 150.5m, ReturnURL = "http://shop.example/done" };
            // Amount 0 is rejected even though this merchant has no payment host yet, so the
            // amount is validated before the host is looked up.
            Assert.Equal("Invalid amount", (string)Post("InitiateSamsungPayService", Signed(merchant, new { AmountTrxn = 0 }))["Message"]);
            Assert.Equal("No payment host is set up for this merchant at the bank", (string)Post("InitiateSamsungPayService", Signed(merchant, request))["Message"]);

            // Sets the merchant's gateway flag. The next statement adds the gateway account,
            // copying MerchantRefId from the merchant row with BankId 1 and a service id of "svc-"
            // plus the merchant id.
            Scalar("update \"Merchant\" set \"IsCyberSource\" = true where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            Scalar("insert into \"CyberSourceAccount\" (\"MerchantRefId\", \"BankId\", \"SamsungPayServiceId\") select \"MerchantRefId\", 1, 'svc-' || @m from \"Merchant\" where \"MerchantId\" = @m::numeric",
                ("m", merchant.MerchantId));
            var res = Post("InitiateSamsungPayService", Signed(merchant, request));
            Assert.True((bool)res["Success"], (string)res["Message"]);
            string url = (string)res["ThreeDSUrl"];
            // The reply points at the wallet check page with a token query parameter.
            Assert.StartsWith("http://127.0.0.1:8080/Lightbox/ThreeDSChecker/CheckWallet?token=", url);
            // Takes the 36 characters after "token="; Guid.Parse throws unless they form a dashed
            // GUID.
            var token = Guid.Parse(url.Substring(url.IndexOf("token=") + 6, 36));
            // The token is the ThreeDSTxnGuid of the pending row. Its Command column holds JSON
            // whose "id" is the wallet transaction created at the payment service.
            string command = (string)Scalar("select \"Command\" from \"ThreeDSTrxn\" where \"ThreeDSTxnGuid\" = @g and \"GatewayType\" = 'CyberSourceSamsung' and \"Currency\" = '818'", ("g", token));
            var transaction = JObject.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/samsungpay/transactions/" + JObject.Parse(command)["id"]).Result);
            // The wallet transaction carries the service id seeded above, and the stored currency
            // 818 is sent on as "EGP". The total 150.5 arrives unchanged.
            Assert.Equal("svc-" + merchant.MerchantId, (string)transaction["serviceId"]);
            Assert.Equal("EGP", (string)transaction["currency"]);
            Assert.Equal(150.5m, (decimal)transaction["total"]);
        }
    }
}
