/*
 * Tests the portal account services. A helper registers a fresh mobile number at the identity
 * server. The tests then log in, check tokens and registration, reset a password through an
 * authorization reference, and read stored user info. Passwords are encrypted with AesGcm256
 * before posting, using the key set in the static constructor. The reset test relies on its order:
 * authorize, weak reset, good reset, login, then reuse of the reference.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLRANEX.Security;
using System;
using System.Net.Http;
using System.Text;
using Xunit;
using static PayLinkManagement.Tests.TestClient;

namespace PayLinkManagement.Tests
{
    /// <summary>MoMo Pay portal accounts at the identity server, and the MTN MoMo authorization that resets a password.</summary>
    public class MoMoPayAccountTests
    {
        private const string StrongPassword = "Momo#Pay2026";

        /// <summary>
        /// A static constructor runs before the first test instance is built, so the key is in
        /// place before any AesGcm256.encrypt call in this class.
        /// </summary>
        static MoMoPayAccountTests()
        {
            // The AesGcm256Key of web/Web.config, so that the test encrypts as the merchant's client does.
            Environment.SetEnvironmentVariable("PAYLINK_AESGCM256_KEY", "Q+KPYBLfNDG0uhD3CbSnpxObJ1wImn7+FTJ2pZO8pck=");
        }

        /// <summary>An account of the identity server, registered through its stand-in, for a new mobile number.</summary>
        private static string RegisterAccount()
        {
            // Each call picks a random seven-digit suffix, so numbers rarely collide between
            // tests.
            string mobile = "23324" + new Random().Next(1000000, 9999999);
            var body = new StringContent(JsonConvert.SerializeObject(new { UserName = mobile, Password = StrongPassword, RoleType = 1 }), Encoding.UTF8, "application/json");
            // Registers directly at the identity server, not through the services under test, and
            // asserts success before returning the number.
            Assert.True((bool)JObject.Parse(new HttpClient().PostAsync("http://127.0.0.1:8090/identity/Register", body).Result.Content.ReadAsStringAsync().Result)["Success"]);
            return mobile;
        }

        private static JObject Login(string mobile, string password)
        {
            // The password is sent encrypted, as the services expect.
            return Post("MOMOPayLoginAccountService", new { UserName = mobile, Password = AesGcm256.encrypt(password) });
        }

        [Fact]
        public void Login_returns_a_token_that_CheckToken_accepts()
        {
            string mobile = RegisterAccount();
            var login = Login(mobile, StrongPassword);
            Assert.True((bool)login["Success"], (string)login["Message"]);

            var check = Post("MOMOPayCheckTokenService", new { AuthToken = (string)login["AuthToken"] });
            Assert.True((bool)check["IsValid"]);
            Assert.Equal(mobile, (string)check["UserName"]);
            // An unknown token is reported as invalid rather than as an error.
            Assert.False((bool)Post("MOMOPayCheckTokenService", new { AuthToken = "forged" })["IsValid"]);

            // A wrong password gets the same message as an unknown user.
            Assert.Equal("Invalid user name or password", (string)Login(mobile, "Wrong#Pass1")["Message"]);
        }

        [Fact]
        public void CheckMerchantIsRegister_knows_the_registered_numbers()
        {
            Assert.True((bool)Post("MOMOPayCheckMerchantIsRegisterService", new { MobileNumber = RegisterAccount() })["IsRegister"]);
            Assert.False((bool)Post("MOMOPayCheckMerchantIsRegisterService", new { MobileNumber = "233000000001" })["IsRegister"]);
            // An empty body is refused with this message rather than answered with IsRegister
            // false.
            Assert.Equal("Required fields are missing", (string)Post("MOMOPayCheckMerchantIsRegisterService", new { })["Message"]);
        }

        [Fact]
        public void A_MoMo_authorization_reference_resets_the_password_once()
        {
            string mobile = RegisterAccount();
            var authorize = Post("MoMoPayAuthorizeForResetPasswordService", new { MobileNumber = mobile, CallBackURL = "http://127.0.0.1/done", Environment = "sandbox" });
            Assert.True((bool)authorize["Success"], (string)authorize["Message"]);
            string reference = (string)authorize["ReferenceNumber"];
            // The authorization stores a callback request row keyed by the returned reference.
            Assert.Equal(1, Scalar("select \"CallBackStatus\" from \"MomoPayCallBackRequest\" where \"IdGuid\" = @g", ("g", Guid.Parse(reference))));

            object Reset(string password) => new { MobileNumber = mobile, ReferenceNumber = reference, Password = AesGcm256.encrypt(password) };
            // A weak password is refused without using up the reference, since the next reset with
            // the same reference succeeds.
            Assert.False((bool)Post("MOMOPayResetPasswordService", Reset("weak"))["Success"]);
            var reset = Post("MOMOPayResetPasswordService", Reset("New#Momo2027"));
            Assert.True((bool)reset["Success"], (string)reset["Message"]);
            Assert.True((bool)Login(mobile, "New#Momo2027")["Success"]);
            // The successful reset used up the reference, so a third reset is refused.
            Assert.Equal("Invalid request", (string)Post("MOMOPayResetPasswordService", Reset("Other#Momo2028"))["Message"]);

            // The test expects a production request to be refused with this message, while sandbox
            // succeeds.
            Assert.Equal("The service is not available now, please try again later",
                (string)Post("MoMoPayAuthorizeForResetPasswordService", new { MobileNumber = mobile, CallBackURL = "http://127.0.0.1/done", Environment = "production" })["Message"]);
        }

        [Fact]
        public void GetMerchantInfo_returns_the_stored_user_info_of_a_new_number()
        {
            string mobile = "23355" + new Random().Next(1000000, 9999999);
            var reference = Guid.NewGuid();
            // Writes the row directly so the service finds a completed request without a real
            // authorization. ResponseStr holds the user info the service returns.
            Scalar("insert into \"MomoPayCallBackRequest\" (\"IdGuid\", \"CallBackType\", \"CallBackStatus\", \"MobileNumber\", \"ResponseStr\") values (@g, 4, 2, @m, @r)",
                ("g", reference), ("m", mobile), ("r", "{\"sub\":\"" + mobile + "\",\"name\":\"Ama Mensah\",\"status\":\"ACTIVE\"}"));
            var res = Post("MoMoPayGetMerchantInfoService", new { MobileNumber = mobile, ReferenceNumber = reference.ToString() });
            Assert.True((bool)res["Success"]);
            // MerchantData is the stored JSON, so its name field comes back unchanged.
            Assert.Equal("Ama Mensah", (string)res["MerchantData"]["name"]);

            res = Post("MoMoPayGetMerchantInfoService", new { MobileNumber = mobile, ReferenceNumber = Guid.NewGuid().ToString() });
            // A reference with no stored row fails.
            Assert.False((bool)res["Success"]);
        }
    }
}
