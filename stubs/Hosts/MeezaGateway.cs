// Stand-in for the Meeza 3-D Secure gateway (IPG, the NPS format): the browser posts it the card fields the middleware
// composed; it checks their hash with the secret of the client (AccessCode) it has on its books, verifies the card
// (check digit and expiry) and answers the signed result the browser brings back as ThreeDSResponseData (Base64 JSON).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Hosts
{
    public class MeezaGateway : IHost
    {
        private readonly Dictionary<string, string> clients = new Dictionary<string, string> { { "paylink-client", "meeza-demo-secret" } };

        public string Name => "meeza";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST" || request.Path != "/pay")
            {
                return null;
            }
            var body = request.Body;
            string secret;
            if (!clients.TryGetValue((string)body["AccessCode"] ?? string.Empty, out secret))
            {
                return Reply.Error(400, "Unknown client");
            }
            var signed = new Dictionary<string, string>
            {
                { "Amount", (string)body["Amount"] },
                { "CardNumber", (string)body["CardNum"] },
                { "ClientId", (string)body["AccessCode"] },
                { "Currency", (string)body["Currency"] },
                { "MerchantName", (string)body["MerchantName"] }
            };
            if (Sign(signed, secret) != (string)body["SecureHash"])
            {
                return Reply.Error(400, "Invalid secure hash");
            }
            bool verified = Cards.Check((string)body["CardNum"], (string)body["CardExp"]) == null;
            var result = new Dictionary<string, string>
            {
                { "VerificationStatus", verified ? "Y" : "F" },
                { "VerificationToken", verified ? Convert.ToBase64String(Guid.NewGuid().ToByteArray()) : string.Empty },
                { "MerchTxnRef", (string)body["MerchTxnRef"] ?? string.Empty },
                { "Amount", (string)body["Amount"] }
            };
            result["SecureHash"] = Sign(result, secret);
            return Reply.Ok(new { ThreeDSResponseData = Convert.ToBase64String(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(result))) });
        }

        private static string Sign(Dictionary<string, string> fields, string secret)
        {
            string data = string.Join("&", fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2")));
            }
        }
    }
}
