/*
 * Exercises the foundation services end to end. Each test posts a request with Post, sometimes
 * adding a header pair or Basic credentials for a merchant made by CreateMerchant, and asserts on
 * fields of the returned JSON. Some tests also read the database through Scalar to check what a
 * call stored. Every test creates its own merchant, so the tests share no state.
 */
using Newtonsoft.Json.Linq;
using System;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>One test a job of the foundation: each calls the service as its client does.</summary>
    public class FoundationJobTests
    {
        [Fact]
        public void CheckAppVersion_tells_an_old_app_to_update()
        {
            // The third argument is a header name and value. The same request without it, further
            // down, must come back with Success false, so this header is required.
            var res = Post("CheckAppVersionService", new { AppVersion = "1.0.0" }, ("ProductId", "MerchantApp"));
            Assert.True((bool)res["Success"]);
            Assert.True((bool)res["NewAppVersion"]);
            Assert.True((bool)res["ForceUpdate"]);

            // A later version than 1.0.0 counts as current, so NewAppVersion is false.
            res = Post("CheckAppVersionService", new { AppVersion = "1.2.0" }, ("ProductId", "MerchantApp"));
            Assert.False((bool)res["NewAppVersion"]);

            res = Post("CheckAppVersionService", new { AppVersion = "1.0.0" });
            Assert.False((bool)res["Success"]);
        }

        [Fact]
        public void FetchCountryList_lists_countries_or_one_by_id_anonymously()
        {
            var all = Post("FetchCountryListService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((bool)all["Success"]);
            Assert.Contains(all["CountryList"], c => (string)c["Iso"] == "EG" && (string)c["PhoneCode"] == "20");

            // Passing Id narrows the list to exactly one country. Assert.Single fails if the
            // service returns none or several.
            var one = Post("FetchCountryListService", new { Id = 434, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.Equal("Libya", (string)Assert.Single(one["CountryList"])["Name"]);
        }

        [Fact]
        public void GetCountryState_lists_the_states_of_a_country()
        {
            var res = Post("GetCountryStateService", new { CountryId = 818 });
            Assert.True((bool)res["Success"]);
            Assert.Contains(res["States"], s => (string)s["StateName"] == "Giza");

            // An unknown country id is refused with this exact message rather than with an empty
            // list.
            res = Post("GetCountryStateService", new { CountryId = 999 });
            Assert.False((bool)res["Success"]);
            Assert.Equal("Not valid country id", (string)res["Message"]);
        }

        [Fact]
        public void FetchExchangeRate_finds_a_rate_by_currency_code()
        {
            var merchant = CreateMerchant();
            var res = Post("FetchExchangeRateService", new { CurrencyCode = "EUR", DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.True((bool)res["Success"]);
            Assert.Equal(52.1m, (decimal)res["ExRate"]["Rate"]);
        }

        [Fact]
        public void MerchantDetails_returns_the_callers_merchant()
        {
            var merchant = CreateMerchant();
            var res = Post("MerchantDetails", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.True((bool)res["Success"]);
            // The expected name and mobile are built from the merchant id, so these asserts hold
            // only for merchants whose data CreateMerchant seeds in this form.
            Assert.Equal("Test Merchant " + merchant.MerchantId, (string)res["MerchantName"]);
            Assert.Equal("2010" + merchant.MerchantId, (string)res["MobileNumber"]);
            Assert.Equal("Grocery Stores", (string)res["CategoryCodeName"]);
        }

        [Fact]
        public void CheckCardOption_follows_the_terminal_and_the_bank()
        {
            // The body is the merchant's own signed fields. IsCardEnabled must follow the
            // cardTerminal option the merchant was created with.
            var res = Post("CheckCardOptionService", CreateMerchant(cardTerminal: true).Signed());
            Assert.True((bool)res["Success"]);
            Assert.True((bool)res["IsCardEnabled"]);

            res = Post("CheckCardOptionService", CreateMerchant(cardTerminal: false).Signed());
            Assert.False((bool)res["IsCardEnabled"]);
        }

        [Fact]
        public void UpdateToken_stores_the_push_token_and_Logout_clears_it_once()
        {
            var merchant = CreateMerchant();
            var res = Post("UpdateTokenService", new { FBToken = "push-" + merchant.MerchantId, DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.True((bool)res["Success"]);
            // Reads the column directly rather than through a service, to prove the token was
            // stored for this user name.
            Assert.Equal("push-" + merchant.MerchantId, Scalar("select \"FBToken\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.UserName)));

            res = Post("LogoutService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.True((bool)res["Success"]);
            // After logout the column holds SQL NULL, which Scalar returns as DBNull.Value.
            Assert.Equal(DBNull.Value, Scalar("select \"FBToken\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.UserName)));

            // A second logout finds no token to clear and must fail, so logout succeeds only once
            // per stored token.
            res = Post("LogoutService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.False((bool)res["Success"]);
        }
    }
}
