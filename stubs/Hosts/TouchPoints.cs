// Stand-in for the loyalty-points host (RENMETEC Touch Points): a payment initiation checks the card and
// the amount, issues an OTP for the card holder and keeps it, in memory, by its requestId;
// GET /points/otps?requestId= shows what it issued (the OTP it "sent").
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class TouchPoints : IHost
    {
        private readonly Dictionary<string, JObject> issued = new Dictionary<string, JObject>();
        private readonly Random random = new Random();
        private readonly object sync = new object();
        private int reference = 100000;

        public string Name => "points";

        public Reply Handle(HostRequest request)
        {
            lock (sync)
            {
                if (request.Method == "GET" && request.Path == "/otps")
                {
                    JObject otp;
                    return issued.TryGetValue(request.Query["requestId"] ?? "", out otp) ? Reply.Ok(otp) : Reply.Error(404, "No such request");
                }
                if (request.Method == "POST" && request.Path == "/paymentInitiation")
                {
                    return Initiate(request.Body);
                }
                return null;
            }
        }

        private Reply Initiate(JObject body)
        {
            string card = (string)body["cardNumber"] ?? "";
            string expiry = (string)body["expiryDate"] ?? "";
            long amount = (long?)body["amount"] ?? 0;
            DateTime expires;
            string error = null;
            if (string.IsNullOrEmpty((string)body["merchantId"]) || string.IsNullOrEmpty((string)body["subMerchantId"]))
            {
                error = "Unknown merchant";
            }
            else if (card.Length < 13 || card.Length > 19)
            {
                error = "Invalid card number";
            }
            else if (!DateTime.TryParseExact(expiry, "yyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out expires) || expires.AddMonths(1) <= DateTime.Today)
            {
                error = "Card expired";
            }
            else if (amount <= 0)
            {
                error = "Invalid amount";
            }
            if (error != null)
            {
                return Reply.Ok(new { success = "false", response = new { errorDesc = error } });
            }
            var otp = new JObject
            {
                ["requestId"] = Guid.NewGuid().ToString(),
                ["otpReferenceNumber"] = (++reference).ToString(),
                ["otp"] = random.Next(100000, 999999).ToString(),
                ["card"] = card.Substring(0, 6) + "******" + card.Substring(card.Length - 4),
                ["amount"] = amount,
                ["subMerchantId"] = body["subMerchantId"]
            };
            issued.Add((string)otp["requestId"], otp);
            return Reply.Ok(new { success = "true", response = new { otpReferenceNumber = otp["otpReferenceNumber"], requestId = otp["requestId"] } });
        }
    }
}
