// Stand-in for Samsung Pay's web checkout: creates a transaction for a merchant's service id, amount and
// callback, keeping the transactions it created, in memory, by id (GET /samsungpay/transactions/{id}).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class SamsungPay : IHost
    {
        private readonly Dictionary<string, JObject> transactions = new Dictionary<string, JObject>();
        private readonly HashSet<string> orderNumbers = new HashSet<string>();
        private readonly object sync = new object();

        public string Name => "samsungpay";

        public Reply Handle(HostRequest request)
        {
            lock (sync)
            {
                if (request.Method == "POST" && request.Path == "/transactions")
                {
                    return Create(request.Body);
                }
                JObject transaction;
                if (request.Method == "GET" && request.Path.StartsWith("/transactions/") && transactions.TryGetValue(request.Path.Substring("/transactions/".Length), out transaction))
                {
                    return Reply.Ok(transaction);
                }
                return null;
            }
        }

        private Reply Create(JObject body)
        {
            string currency = (string)body["currency"] ?? "";
            if (string.IsNullOrEmpty((string)body["serviceId"]) || string.IsNullOrEmpty((string)body["callback"]))
            {
                return Reply.Ok(new { resultCode = "OPM1N1001", resultMessage = "serviceId and callback are required" });
            }
            if (((decimal?)body["total"] ?? 0) <= 0 || currency.Length != 3)
            {
                return Reply.Ok(new { resultCode = "OPM1N1002", resultMessage = "Invalid amount or currency" });
            }
            if (!orderNumbers.Add((string)body["orderNumber"] ?? ""))
            {
                return Reply.Ok(new { resultCode = "OPM1N1003", resultMessage = "Duplicate order number" });
            }
            string id = Guid.NewGuid().ToString("N");
            var transaction = (JObject)body.DeepClone();
            transaction["id"] = id;
            transaction["status"] = "CREATED";
            transactions.Add(id, transaction);
            return Reply.Ok(new { resultCode = "0", resultMessage = "SUCCESS", id, href = "http://127.0.0.1:8090/samsungpay/transactions/" + id });
        }
    }
}
