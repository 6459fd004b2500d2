// Stand-in for UPG (the payment gateway that serves UPG merchants): keeps, in memory, the requests
// to pay asked of it and answers each with its own system reference.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class Upg : IHost
    {
        private readonly List<JObject> requestsToPay = new List<JObject>();
        private readonly object sync = new object();

        public string Name => "upg";

        public Reply Handle(HostRequest request)
        {
            if (request.Path != "/paylink.svc/api/RequestToPay")
            {
                return null;
            }
            lock (sync)
            {
                if (request.Method == "GET")
                {
                    return Reply.Ok(requestsToPay.Where(r => (string)r["MobileNumber"] == request.Query["mobile"]));
                }
                var body = request.Body;
                if (string.IsNullOrEmpty((string)body["MerchantId"]) || string.IsNullOrEmpty((string)body["SecureHash"])
                    || string.IsNullOrEmpty((string)body["MobileNumber"]) || (((decimal?)body["Amount"] ?? 0) <= 0 && string.IsNullOrEmpty((string)body["ISOQR"])))
                {
                    return Reply.Ok(new { Success = "False", Message = "Invalid request to pay" });
                }
                var sent = (JObject)body.DeepClone();
                sent["SystemReference"] = requestsToPay.Count + 5000001L;
                requestsToPay.Add(sent);
                return Reply.Ok(new { Success = "True", Message = "Request to pay sent", SystemReference = (long)sent["SystemReference"],
                    TxnDate = DateTime.Now.ToString("yyyyMMddHHmmss"), ReceiverAccountNumber = (string)body["MobileNumber"], ReceiverScheme = "UPG",
                    MerchantReference = (string)body["MerchantReference"], Validity = (string)body["Validity"], ISOQR = (string)body["ISOQR"] });
            }
        }
    }
}
