/*
 * Exercises the merchant app's account services end to end through the shared TestClient helpers.
 * Each test creates its own merchant, calls services with `Post`, and checks the JSON reply. Some
 * tests also read or change database rows with `Scalar` to set up or confirm state the reply
 * doesn't show. Most calls need a login first, because its `AuthToken`, `UserId` and survey
 * questions feed the requests that follow.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>Login and user accounts: the merchant app's login, passwords, PIN, additional data and survey.</summary>
    public class UserAccountTests
    {
        /// <summary>
        /// Sends the password through `Encrypt3Des` with no explicit key, plus a fresh local
        /// timestamp. The `ProductId` header defaults to the merchant app, and tests override it to
        /// prove another product is refused.
        /// </summary>
        private static JObject Login(string userName, string password, string productId = "MerchantApp")
        {
            return Post("LoginService", new { UserName = userName, Password = Encrypt3Des(password), DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, ("ProductId", productId));
        }

        /// <summary>
        /// Builds the header tuple that `Post` accepts, using the `AuthToken` from a successful
        /// login. A failed login has no token, so the header would be `Bearer ` followed by
        /// nothing.
        /// </summary>
        private static (string, string) Bearer(JObject login)
        {
            return ("Authorization", "Bearer " + (string)login["AuthToken"]);
        }

        [Fact]
        public void Login_gives_a_token_that_the_Bearer_scheme_accepts()
        {
            // A token is only worth checking if the login itself succeeded, so the login reply is
            // fully checked first. It must carry response code `0`, the merchant as primary, its
            // terminal and at least one survey question.
            var merchant = CreateMerchant();
            var login = Login(merchant.UserName, Password);
            Assert.True((bool)login["Success"], (string)login["Message"]);
            Assert.Equal("0", (string)login["RespCode"]);
            Assert.Equal(merchant.MerchantId, (string)login["PrimaryMerchant"]["MerchantId"]);
            Assert.Contains(merchant.TerminalId, login["Terminals"].Select(t => (string)t));
            Assert.NotEmpty(login["SurveyQuestions"]);

            // The only credential for this call is the bearer header. The merchant name coming
            // back proves the token identifies this user's merchant.
            var details = Post("MerchantDetails", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Bearer(login));
            Assert.True((bool)details["Success"]);
            Assert.Equal("Test Merchant " + merchant.MerchantId, (string)details["MerchantName"]);
        }

        [Fact]
        public void Login_in_Arabic_answers_the_Arabic_survey_and_channels_and_stores_the_users_language()
        {
            var merchant = CreateMerchant();
            // The login is sent by hand so that an `Accept-Language` header of `ar` can be added
            // alongside `ProductId`.
            var login = Post("LoginService", new { UserName = merchant.UserName, Password = Encrypt3Des(Password), DateTimeLocalTrxn = NewDateTimeLocalTrxn() },
                ("ProductId", "MerchantApp"), ("Accept-Language", "ar"));
            Assert.True((bool)login["Success"], (string)login["Message"]);
            Assert.Contains(login["SurveyQuestions"], q => (string)q["Question"] == "ما مدى سهولة تحصيل أول دفعة لك؟");
            Assert.Contains(login["Channels"], c => (string)c["DisplayName"] == "بطاقة");
            // The third argument makes the comparison ignore case. The language from the header
            // must be saved on the user's profile row, not just used for this reply.
            Assert.Equal("ar", (string)Scalar("select \"Lang\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.UserName)), true);
        }

        [Fact]
        public void Login_refuses_another_app_and_blocks_after_too_many_wrong_passwords()
        {
            var merchant = CreateMerchant();
            // A right password with the wrong product gets the same message as a wrong password.
            Assert.Equal("User name or password is incorrect", (string)Login(merchant.UserName, Password, "OtherApp")["Message"]);

            // Two wrong passwords give the ordinary message, and the third blocks the account.
            // That leaves `Status` at 2, and afterwards even the right password fails.
            Assert.Equal("User name or password is incorrect", (string)Login(merchant.UserName, "Wrong-1")["Message"]);
            Assert.Equal("User name or password is incorrect", (string)Login(merchant.UserName, "Wrong-2")["Message"]);
            Assert.Equal("Your account is blocked, please contact your bank", (string)Login(merchant.UserName, "Wrong-3")["Message"]);
            Assert.Equal(2, Scalar("select \"Status\" from \"UserProfile\" where \"UserName\" = @u", ("u", merchant.UserName)));
            Assert.False((bool)Login(merchant.UserName, Password)["Success"]);
        }

        [Fact]
        public void Login_refuses_an_expired_or_dormant_account_with_the_right_password()
        {
            var expired = CreateMerchant();
            // The expiry date is moved to a day ago, so the password is still right but the
            // account has expired.
            Scalar("update \"UserProfile\" set \"ExpirationDate\" = now() - interval '1 day' where \"UserName\" = @u", ("u", expired.UserName));
            Assert.Equal("Your account has expired", (string)Login(expired.UserName, Password)["Message"]);

            var dormant = CreateMerchant();
            // A last activity 100 days back must count as dormant. That case gets its own message,
            // not the password message.
            Scalar("update \"UserProfile\" set \"LastActivityDate\" = now() - interval '100 days' where \"UserName\" = @u", ("u", dormant.UserName));
            Assert.Equal("Your account is dormant, please contact your bank", (string)Login(dormant.UserName, Password)["Message"]);
        }

        [Fact]
        public void ForceUpdatePassword_changes_the_password_and_refuses_a_weak_one()
        {
            var merchant = CreateMerchant();
            var login = Login(merchant.UserName, Password);
            // Here the password fields are encrypted with an explicit key, unlike at login.
            // `123456` is refused with a message that starts with the given prefix. The test then
            // sends a second new password to show a good one is accepted.
            var weak = Post("ForceUpdatePasswordService", new { UserId = (int)login["UserId"], OldPassword = Encrypt3Des(Password, "<3DES_PASSWORD_KEY>"),
                NewPassword = Encrypt3Des("123456", "<3DES_PASSWORD_KEY>"), DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Bearer(login));
            Assert.StartsWith("Request fields required: NewPassword must be six digits", (string)weak["Message"]);

            var res = Post("ForceUpdatePasswordService", new { UserId = (int)login["UserId"], OldPassword = Encrypt3Des(Password, "<3DES_PASSWORD_KEY>"),
                NewPassword = Encrypt3Des("384917", "<3DES_PASSWORD_KEY>"), DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Bearer(login));
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Logging in with the new password, not the default one, proves the change was stored.
            Assert.True((bool)Login(merchant.UserName, "384917")["Success"]);
        }

        [Fact]
        public void ForgotPassword_resets_by_SMS_when_the_mobile_matches_else_opens_one_request()
        {
            var merchant = CreateMerchant();
            // Built from the merchant id to match the mobile number the test expects on the
            // merchant's profile. A match makes the service reset by SMS.
            string mobile = "2010" + merchant.MerchantId;
            var res = Post("ForgotPasswordService", new { UserName = merchant.UserName, UserMobileNumber = mobile, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.True((bool)res["IsSendSMS"]);
            // Takes the newest message sent to that mobile number from the test SMS endpoint.
            var sms = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:8090/sms/messages?mobile=" + mobile).Result).Last;
            // Takes the six digits that follow `password is`. If the text doesn't match, `Value`
            // is empty and the login below fails.
            string newPassword = Regex.Match((string)sms["Text"], @"password is (\d{6})").Groups[1].Value;
            Assert.True((bool)Login(merchant.UserName, newPassword)["Success"]);

            var prefixed = CreateMerchant();
            // A `+` is put in front of the stored phone. The request then sends a number in the
            // form `010` plus the merchant id, along with an email. The test expects this still to
            // reset by SMS.
            Scalar("update \"UserProfile\" set \"Phone\" = '+' || \"Phone\" where \"UserName\" = @u", ("u", prefixed.UserName));
            res = Post("ForgotPasswordService", new { UserName = prefixed.UserName, UserEmail = prefixed.UserName + "@shop.example", UserMobileNumber = "010" + prefixed.MerchantId, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((bool)res["IsSendSMS"], (string)res["Message"]);

            var other = CreateMerchant();
            // A mobile number that matches nothing is refused outright; the service doesn't fall
            // back to opening a request.
            res = Post("ForgotPasswordService", new { UserName = other.UserName, UserMobileNumber = "2019999", DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.Equal("The e-mail or mobile number is not correct", (string)res["Message"]);
            // With no email or mobile, the service opens a merchant request with a positive id
            // instead of sending an SMS. Asking again while that request is open is refused.
            res = Post("ForgotPasswordService", new { UserName = other.UserName, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.True((long)res["MerchantRequestId"] > 0);
            res = Post("ForgotPasswordService", new { UserName = other.UserName, DateTimeLocalTrxn = NewDateTimeLocalTrxn() });
            Assert.Equal("A request to reset your password is already open", (string)res["Message"]);
        }

        [Fact]
        public void CheckOnlinePin_accepts_the_users_pin_and_blocks_after_failures_but_not_another_merchants_user()
        {
            var merchant = CreateMerchant();
            var other = CreateMerchant();
            // The other merchant's user logs in once here. Near the end of the test it logs in
            // again, to show it wasn't blocked.
            Login(other.UserName, Password);
            var login = Login(merchant.UserName, Password);
            // The PIN body is encrypted with its own key. The user name falls back to the
            // logged-in merchant's when none is given. The merchant's PIN is expected to be the
            // shared test `Password`.
            object Pin(string pin, string userName = null) => new { UserName = userName ?? merchant.UserName, Password = Encrypt3Des(pin, "YOUR_3DES_KEY_HERE"), DateTimeLocalTrxn = NewDateTimeLocalTrxn() };
            var res = Post("CheckOnlinePinService", Pin(Password), Bearer(login));
            Assert.True((bool)res["IsValidOnlinePin"]);

            // Three wrong PINs are sent in the other user's name, using this merchant's token. The
            // check below shows they don't block that user.
            foreach (string pin in new[] { "000000", "000001", "000002" })
            {
                Assert.False((bool)Post("CheckOnlinePinService", Pin(pin, other.UserName), Bearer(login))["IsValidOnlinePin"]);
            }
            Assert.True((bool)Login(other.UserName, Password)["Success"]);

            // The same three wrong PINs sent for this merchant's own user block it on the third
            // try.
            Post("CheckOnlinePinService", Pin("000000"), Bearer(login));
            Post("CheckOnlinePinService", Pin("000001"), Bearer(login));
            res = Post("CheckOnlinePinService", Pin("000002"), Bearer(login));
            Assert.False((bool)res["IsValidOnlinePin"]);
            Assert.True((bool)res["IsBlocked"]);
        }

        [Fact]
        public void GetAdditionalData_counts_unseen_notifications_and_shows_the_wallet_balance()
        {
            var merchant = CreateMerchant();
            // Three notification rows are added, and only the two unseen ones should be counted.
            Scalar("insert into \"UserNotification\" (\"UserName\", \"IsSeen\") values (@u, false), (@u, false), (@u, true)", ("u", merchant.UserName));
            // The merchant must be flagged as having a wallet account, or no balance is shown. The
            // balance row is keyed by the merchant's `MerchantRefId`.
            Scalar("update \"Merchant\" set \"IsSVAAccount\" = true where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            Scalar("insert into \"AMSBalance\" select \"MerchantRefId\", 12345 from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
            // This service is reached with the `Basic` header for the user name, not a bearer
            // token.
            var res = Post("GetAdditionalDataService", new { DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Basic(merchant.UserName));
            Assert.True((bool)res["Success"]);
            Assert.Equal(2, (int)res["NotificationCount"]);
            // The stored 12345 comes back as `123.45`, so the amount is divided by 100 and sent as
            // a string.
            Assert.Equal("123.45", (string)res["MerchantBalance"]);
        }

        [Fact]
        public void SaveUserSurvey_stores_answers_to_the_login_questions_only()
        {
            var merchant = CreateMerchant();
            var login = Login(merchant.UserName, Password);
            // Uses the first question the login offered, so the answer is tied to a valid
            // question.
            int questionId = (int)login["SurveyQuestions"][0]["QuestionId"];
            var res = Post("SaveUserSurveyService", new { Answers = new[] { new { QuestionId = questionId, Answer = "Very easy" } }, DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Bearer(login));
            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The answer is read back from the database by user id and question id, to prove it
            // was saved.
            Assert.Equal("Very easy", Scalar("select \"Answer\" from \"UserSurveyAnswer\" where \"UserId\" = @id and \"QuestionId\" = @q", ("id", (int)login["UserId"]), ("q", questionId)));

            // Question 9999 was not offered at login, so the whole request is refused as invalid.
            res = Post("SaveUserSurveyService", new { Answers = new[] { new { QuestionId = 9999, Answer = "?" } }, DateTimeLocalTrxn = NewDateTimeLocalTrxn() }, Bearer(login));
            Assert.Equal("Invalid request", (string)res["Message"]);
        }
    }
}
