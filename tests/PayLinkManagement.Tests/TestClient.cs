/*
 * Shared helpers for all test classes. Post sends JSON to api/{service}, Call and TerminalCall add
 * a fresh DateTimeLocalTrxn and Basic authentication for the merchant's user, and Signed builds
 * the HMAC-signed body. CreateMerchant writes a merchant, terminal, link, user profile and
 * membership row straight into PostgreSQL through Scalar. It returns a TestMerchant with the plain
 * ids, key and user name the calls need. The timestamp counter and id counter are shared by every
 * test and advanced with Interlocked, so values stay distinct when tests run in parallel.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PayLinkManagement.Tests
{
    /// <summary>Calls the services the way a client does (POST /api/{Service}) and sets up test data in the database.</summary>
    public static class TestClient
    {
        // "Passw0rd!" as stubs/WebMatrix.WebData stores it.
        public const string Password = "Passw0rd!";
        private const string PasswordHash = "AQIUYBBKTcsPTyeNVB6GJBaRG/3Q8IxsCksLmOr3iFKo4JbCtSrupp0nMfuQj96p";
        /// <summary>
        /// One client serves the whole run; the base address ends in a slash so the relative path
        /// api/{service} is appended to it. PAYLINK_URL and PAYLINK_DB replace the defaults when
        /// set.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("PAYLINK_URL") ?? "http://127.0.0.1:8080/") };
        private static readonly string connectionString = Environment.GetEnvironmentVariable("PAYLINK_DB") ?? "Host=127.0.0.1;Port=5433;Database=paylink;Username=postgres";
        /// <summary>
        /// Number of timestamps handed out so far; each call takes the next second after start.
        /// </summary>
        private static int seconds;
        private static readonly Random random = new Random();
        /// <summary>
        /// Merchant and terminal ids come from this counter; a random start between 1000000 and
        /// 8999999 makes a clash with rows left by an earlier run unlikely.
        /// </summary>
        private static int nextId = new Random().Next(1000000, 9000000);

        /// <summary>
        /// Fixed when the class is first used; timestamps run forward from it one second per call,
        /// so the 300th call reaches that moment.
        /// </summary>
        private static readonly DateTime start = DateTime.Now.AddMinutes(-5);

        /// <summary>A time within the replay window that no earlier call of this run has used.</summary>
        public static string NewDateTimeLocalTrxn()
        {
            // The first call gives start plus 1 second, the second start plus 2 seconds, formatted
            // yyyyMMddHHmmss, so no two calls share a value.
            return start.AddSeconds(Interlocked.Increment(ref seconds)).ToString("yyyyMMddHHmmss");
        }

        public static JObject Post(string service, object body, params (string Name, string Value)[] headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/" + service)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            foreach (var header in headers)
            {
                // Added without header validation, so Basic or Bearer credentials and custom
                // headers go through exactly as given.
                request.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }
            var response = http.SendAsync(request).Result;
            // The body is parsed as JSON whatever the status code; a reply that is not a JSON
            // object makes JObject.Parse throw.
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A password as the merchant app sends it (Version 1): 3DES with the MD5 of the key.</summary>
        public static string Encrypt3Des(string password, string key = "<3DES_KEY_PLACEHOLDER>")
        {
            // The MD5 of the key is 16 bytes, which TripleDES takes as a two-key 3DES key. With
            // ECB and PKCS7 padding, equal passwords always give the same base64 text.
            using (var md5 = MD5.Create())
            using (var des = new TripleDESCryptoServiceProvider { Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key)), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
            {
                byte[] data = Encoding.UTF8.GetBytes(password);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static (string, string) Basic(string userName, string password = Password)
        {
            // Builds the Authorization header as Basic followed by the base64 of user:password in
            // UTF-8.
            return ("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
        }

        /// <summary>A call as the merchant's user (Basic), with a fresh DateTimeLocalTrxn.</summary>
        public static JObject Call(string service, TestMerchant merchant, object body)
        {
            var request = JObject.FromObject(body);
            // Overwrites any DateTimeLocalTrxn the body had, so each call carries a value no other
            // call has used.
            request["DateTimeLocalTrxn"] = NewDateTimeLocalTrxn();
            return Post(service, request, Basic(merchant.UserName));
        }

        /// <summary>The same call with the merchant's MerchantId and TerminalId in the body.</summary>
        public static JObject TerminalCall(string service, TestMerchant merchant, object fields = null)
        {
            var body = fields == null ? new JObject() : JObject.FromObject(fields);
            // These set or replace the ids in the fields, so the body always names this merchant
            // and terminal.
            body["MerchantId"] = merchant.MerchantId;
            body["TerminalId"] = merchant.TerminalId;
            return Call(service, merchant, body);
        }

        /// <summary>Sets up billers, invoices and merchant accounts at the invoice-cloud stand-in.</summary>
        public static JObject Cloud(string route, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return JObject.Parse(new HttpClient().PostAsync("http://127.0.0.1:8090/invc/setup/" + route, content).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A new card number of the prefix with a right check digit, so that the card switch opens it with 5000.00.</summary>
        public static string NewCard(string prefix = "4")
        {
            // Pads the prefix with random digits to 15, leaving the 16th place for the check
            // digit.
            string body = prefix + string.Concat(Enumerable.Range(0, 15 - prefix.Length).Select(_ => random.Next(10)));
            // Luhn sum from the right of the 15 digits. The rightmost digit and every second one
            // after it are doubled, with 9 taken off results above 9, because the check digit will
            // sit to their right.
            int sum = body.Reverse().Select((c, i) => i % 2 == 1 ? c - '0' : ((c - '0') * 2 > 9 ? (c - '0') * 2 - 9 : (c - '0') * 2)).Sum();
            // For example 400000000000000: only the 4 is doubled, the sum is 8, and the check
            // digit is (10 - 8) % 10 = 2, giving 4000000000000002.
            return body + (10 - sum % 10) % 10;
        }

        public static object MerchantRefId(TestMerchant merchant)
        {
            return Scalar("select \"MerchantRefId\" from \"Merchant\" where \"MerchantId\" = @m::numeric", ("m", merchant.MerchantId));
        }

        /// <summary>The merchant's signed fields with these fields merged in.</summary>
        public static JObject Signed(TestMerchant merchant, object fields)
        {
            var body = merchant.Signed();
            // Merge replaces same-named keys, so passing MerchantId, TerminalId or
            // DateTimeLocalTrxn here would change a signed value and break the hash.
            body.Merge(JObject.FromObject(fields));
            return body;
        }

        public static string Sign(Dictionary<string, string> fields, string key)
        {
            // Fields are joined as key=value with &, in ordinal key order, so the dictionary's own
            // order does not matter. The HMAC-SHA256 result is 64 upper-case hex characters.
            string data = string.Join("&", fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>The merchant's secure key as the service stores it: RC4 with the RC4Key setting of web/Web.config, as base64.</summary>
        public static string Rc4(string text)
        {
            // RC4 XORs the data with a keystream, so the same routine both encrypts and decrypts.
            byte[] key = Encoding.UTF8.GetBytes("rc4-demo-key"), data = Encoding.UTF8.GetBytes(text), s = Enumerable.Range(0, 256).Select(x => (byte)x).ToArray();
            // Key scheduling: permutes the 256-byte state, taking the key bytes in turn.
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            // Keystream generation: each step swaps two state bytes and XORs the data byte with
            // the state byte they select.
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                data[n] ^= s[(s[i] + s[j]) & 255];
            }
            return Convert.ToBase64String(data);
        }

        public static object Scalar(string sql, params (string, object)[] args)
        {
            // A new connection per statement, so no transaction spans two helper calls.
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    foreach (var arg in args)
                    {
                        // A null argument is sent as DBNull, so nullable columns such as
                        // OriginalTxnId get SQL NULL.
                        command.Parameters.AddWithValue(arg.Item1, arg.Item2 ?? DBNull.Value);
                    }
                    // Returns the first column of the first row, which is why inserts here end
                    // with returning.
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>A merchant of the seeded bank with its primary terminal and a user on that terminal.</summary>
        public static TestMerchant CreateMerchant(bool cardTerminal = true)
        {
            // MerchantId and TerminalId are two consecutive numbers from the shared counter, so no
            // two merchants in a run share one. SecureKey stays plain here for signing and is
            // stored encrypted.
            var m = new TestMerchant { MerchantId = Interlocked.Increment(ref nextId).ToString(), TerminalId = Interlocked.Increment(ref nextId).ToString(), SecureKey = Guid.NewGuid().ToString("N") };
            m.UserName = "user" + m.MerchantId;
            // The database gets the RC4 form of the key; the creditor account is 2010 followed by
            // the merchant id.
            Scalar("insert into \"Merchant\" (\"MerchantId\", \"MerchantName\", \"BankId\", \"CountryId\", \"CreditorAccountNumber\", \"CategoryCodeId\", \"CategoryCodeName\", \"MerchantSecureKey\")"
                + " values (@m::numeric, 'Test Merchant ' || @m, 1, 818, '2010' || @m, 5411, 'Grocery Stores', @k)", ("m", m.MerchantId), ("k", Rc4(m.SecureKey)));
            Scalar("insert into \"Terminal\" (\"TerminalId\", \"Name\", \"TerminalTypeId\", \"BankId\", \"IsCard\") values (@t::numeric, 'Till ' || @t, 101, 1, @c)",
                ("t", m.TerminalId), ("c", cardTerminal));
            // Selects the generated NodeId and MerchantRefId, so it must run after both inserts
            // above; if either row were missing nothing would be linked.
            Scalar("insert into \"TerminalMerchant\" select t.\"NodeId\", m.\"MerchantRefId\", true from \"Terminal\" t, \"Merchant\" m where t.\"TerminalId\" = @t::numeric and m.\"MerchantId\" = @m::numeric",
                ("t", m.TerminalId), ("m", m.MerchantId));
            Scalar("insert into \"UserProfile\" (\"UserName\", \"UserType\", \"MerchantRefId\", \"TerminalNodeId\", \"BankId\", \"Email\", \"Phone\")"
                + " select @u, 'Merchant', m.\"MerchantRefId\", t.\"NodeId\", 1, @u || '@shop.example', '2010' || @m"
                + " from \"Terminal\" t, \"Merchant\" m where t.\"TerminalId\" = @t::numeric and m.\"MerchantId\" = @m::numeric", ("u", m.UserName), ("t", m.TerminalId), ("m", m.MerchantId));
            // Gives the user the stored hash of Password, so Basic calls with the default password
            // succeed.
            Scalar("insert into \"webpages_Membership\" select \"UserId\", @p, now(), now(), true from \"UserProfile\" where \"UserName\" = @u", ("p", PasswordHash), ("u", m.UserName));
            return m;
        }
    }

    public class TestMerchant
    {
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string SecureKey { get; set; }
        public string UserName { get; set; }

        /// <summary>A request of the ApiKey scheme, signed with the merchant's key; fields added afterwards are not signed.</summary>
        public JObject Signed()
        {
            var fields = new Dictionary<string, string>
            {
                ["MerchantId"] = MerchantId,
                ["TerminalId"] = TerminalId,
                ["DateTimeLocalTrxn"] = TestClient.NewDateTimeLocalTrxn()
            };
            // SecureHash is computed from the three fields before it is added, so the hash never
            // covers itself.
            fields["SecureHash"] = TestClient.Sign(fields, SecureKey);
            return JObject.FromObject(fields);
        }
    }
}
