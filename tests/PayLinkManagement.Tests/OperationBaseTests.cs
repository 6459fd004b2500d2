/*
 * Tests the checks that every service request passes before its own work runs, using
 * MerchantDetails as the probe. It covers bearer tokens and their expiry, basic auth with a wrong
 * password or another merchant's ids, and the API-key fields and secure hash. It also covers
 * refusal of replayed or stale requests, and errors logged in the caller's language. Tokens and
 * expiry times are written straight into UserProfile, so a test controls when a session is valid.
 */
using Newtonsoft.Json.Linq;
using System;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>The rules of the operation base that every service rests on.</summary>
    public class OperationBaseTests
    {
        private static object Now()
        {
            // Each call makes a new timestamp, so two calls to Now are never taken as a replay of
            // each other.
            return new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() };
        }

        [Fact]
        public void Bearer_token_is_accepted_while_valid_and_refused_after_expiry()
        {
            var merchant = CreateMerchant();
            string token = Guid.NewGuid().ToString("N");
            // The token is written with an expiry five minutes ahead, which is valid right now.
            Scalar("update \"UserProfile\" set \"AuthToken\" = @t, \"AuthTokenExpiration\" = now() + interval '5 minutes' where \"UserName\" = @u", ("t", token), ("u", merchant.UserName));
            var res = Post("MerchantDetails", Now(), ("Authorization", "Bearer " + token));
            Assert.True((bool)res["Success"]);
            Assert.Equal("Test Merchant " + merchant.MerchantId, (string)res["MerchantName"]);

            // Moving the expiry into the past makes the same token be refused.
            Scalar("update \"UserProfile\" set \"AuthTokenExpiration\" = now() - interval '1 minute' where \"UserName\" = @u", ("u", merchant.UserName));
            res = Post("MerchantDetails", Now(), ("Authorization", "Bearer " + token));
            Assert.False((bool)res["Success"]);
            Assert.Equal("Your session is invalid or has expired, please log in again", (string)res["Message"]);
        }

        [Fact]
        public void Basic_auth_refuses_a_wrong_password_and_another_merchants_ids()
        {
            var merchant = CreateMerchant();
            var other = CreateMerchant();
            var res = Post("MerchantDetails", Now(), Basic(merchant.UserName, "wrong"));
            Assert.False((bool)res["Success"]);
            Assert.Equal("Invalid user name or password", (string)res["Message"]);

            // The credentials are correct, but the ids in the body belong to another merchant.
            res = Post("MerchantDetails", new { MerchantId = other.MerchantId, TerminalId = other.TerminalId, DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.False((bool)res["Success"]);
            Assert.Equal("Not authorized", (string)res["Message"]);
        }

        [Fact]
        public void ApiKey_requires_its_fields_and_a_hash_made_with_the_merchants_key()
        {
            var merchant = CreateMerchant();
            // Only MerchantId is sent, and the message lists the missing fields in the order
            // given.
            var res = Post("MerchantDetails", new { MerchantId = merchant.MerchantId, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.Equal("Request fields required: TerminalId,SecureHash", (string)res["Message"]);

            var signed = merchant.Signed();
            // The body is signed, but its terminal belongs to a different merchant. This is
            // reported before the hash is checked.
            signed["TerminalId"] = CreateMerchant().TerminalId;
            res = Post("MerchantDetails", signed);
            Assert.Equal("Terminal does not belong to the merchant", (string)res["Message"]);

            signed = merchant.Signed();
            // A hash made with the right key over MerchantId alone does not match the hash of the
            // full request.
            signed["SecureHash"] = Sign(new System.Collections.Generic.Dictionary<string, string> { ["MerchantId"] = merchant.MerchantId }, merchant.SecureKey);
            res = Post("MerchantDetails", signed);
            Assert.False((bool)res["Success"]);
            Assert.Equal("Invalid secure hash", (string)res["Message"]);
        }

        [Fact]
        public void A_request_is_refused_when_replayed_or_out_of_its_time_window()
        {
            var merchant = CreateMerchant();
            var signed = merchant.Signed();
            Assert.True((bool)Post("MerchantDetails", signed)["Success"]);
            // Posting the same signed body a second time counts as a replay.
            Assert.Equal("Request is expired or replayed", (string)Post("MerchantDetails", signed)["Message"]);
            string token = Guid.NewGuid().ToString("N");
            Scalar("update \"UserProfile\" set \"AuthToken\" = @t, \"AuthTokenExpiration\" = now() + interval '5 minutes' where \"UserName\" = @u", ("t", token), ("u", merchant.UserName));
            // The replay rule holds for bearer and basic auth alike, not only for signed requests.
            foreach (var auth in new[] { ("Authorization", "Bearer " + token), Basic(merchant.UserName) })
            {
                var now = Now();
                Assert.True((bool)Post("MerchantDetails", now, auth)["Success"]);
                Assert.Equal("Request is expired or replayed", (string)Post("MerchantDetails", now, auth)["Message"]);
            }

            // A timestamp an hour old in yyyyMMddHHmmss format falls outside the window. It is
            // refused even on a service called without any credentials.
            var old = new { DateTimeLocalTrxn = DateTime.Now.AddHours(-1).ToString("yyyyMMddHHmmss") };
            Assert.Equal("Request is expired or replayed", (string)Post("FetchCountryListService", old)["Message"]);
        }

        [Fact]
        public void Errors_are_logged_and_shown_in_the_callers_language()
        {
            // The Accept-Language header selects the language of the error text.
            var res = Post("MerchantDetails", Now(), ("Authorization", "Bearer none"), ("Accept-Language", "ar"));
            Assert.False((bool)res["Success"]);
            // This is the Arabic form of the invalid-session message seen in the token test.
            Assert.Equal("الجلسة غير صالحة أو منتهية، يرجى تسجيل الدخول مرة أخرى", (string)res["Message"]);
            // The newest exception logged for MerchantDetails holds the same text the caller
            // received, already localized.
            Assert.Equal((string)res["Message"], Scalar("select e.\"Message\" from \"ExceptionLog\" e join \"CommunicationLog\" c on c.\"Id\" = e.\"CommunicationLogId\""
                + " where c.\"ServiceName\" = 'MerchantDetails' order by e.\"Id\" desc limit 1"));
        }
    }
}
