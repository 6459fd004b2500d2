// Stand-in for Apple Pay's payment-session service (the bank as platform integrator): opens a merchant
// session for a merchant identifier on one of the domains the request registers, and keeps the
// sessions it opened, in memory, by their merchantSessionIdentifier.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class ApplePay : IHost
    {
        private readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        private readonly object sync = new object();

        public string Name => "applepay";

        /// <summary>
        /// This stub accepts any caller, unlike Apple's payment-session service, which takes only
        /// requests made over mutual TLS with the merchant's identity certificate.
        /// </summary>
        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST" || request.Path != "/paymentSession")
            {
                return null;
            }
            var body = request.Body;
            string merchantIdentifier = (string)body["merchantIdentifier"];
            string context = (string)body["initiativeContext"];
            var domains = body["domainNames"]?.Values<string>().ToList() ?? new List<string>();
            if (string.IsNullOrEmpty(merchantIdentifier) || (string)body["initiative"] != "web")
            {
                return Fail("merchantIdentifier and the web initiative are required");
            }
            if (string.IsNullOrEmpty(context) || !domains.Contains(context))
            {
                return Fail("initiativeContext is not a registered domain");
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string hashedIdentifier = Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(merchantIdentifier)));
            var session = new JObject
            {
                ["epochTimestamp"] = now,
                ["expiresAt"] = now + 3600000,
                ["merchantSessionIdentifier"] = "SSH" + Guid.NewGuid().ToString("N").ToUpperInvariant(),
                ["nonce"] = Guid.NewGuid().ToString("N").Substring(0, 8),
                ["merchantIdentifier"] = hashedIdentifier,
                ["domainName"] = context,
                ["displayName"] = (string)body["displayName"],
                ["operationalAnalyticsIdentifier"] = body["displayName"] + ":" + hashedIdentifier,
                ["retries"] = 0
            };
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)body["encryptTo"] ?? merchantIdentifier)))
            {
                session["signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(session.ToString())));
            }
            lock (sync)
            {
                sessions.Add((string)session["merchantSessionIdentifier"], session);
            }
            return new Reply { Status = 200, Json = session };
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static Reply Fail(string message)
        {
            return new Reply { Status = 400, Json = new JObject { ["statusCode"] = "400", ["statusMessage"] = message } };
        }
    }
}
