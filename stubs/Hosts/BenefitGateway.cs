// Stand-in for the BENEFIT payment gateway: checks the tranportal credentials and the amount of a
// payment initiation, keeps the payments initiated through it and answers with their payment page.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Hosts
{
    public class BenefitGateway : IHost
    {
        private readonly Dictionary<string, string> payments = new Dictionary<string, string>();
        private readonly object sync = new object();

        public string Name => "benefit";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST" || request.Path != "/PaymentInit")
            {
                return null;
            }
            var body = request.Body;
            decimal amount;
            if (string.IsNullOrEmpty((string)body["id"]) || string.IsNullOrEmpty((string)body["password"]))
            {
                return Reply.Ok(new { status = "2", error = "IPAY0100001", errorText = "Missing tranportal id or password" });
            }
            if (!decimal.TryParse((string)body["amt"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return Reply.Ok(new { status = "2", error = "IPAY0100011", errorText = "Invalid amount" });
            }
            string paymentId = DateTime.Now.ToString("yyMMddHHmmssfff");
            lock (sync)
            {
                payments[paymentId] = (string)body["trackId"];
            }
            return Reply.Ok(new { status = "1", result = "http://127.0.0.1:8090/benefit/pay?PaymentID=" + paymentId });
        }
    }
}
