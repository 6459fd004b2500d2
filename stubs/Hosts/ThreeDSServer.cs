// Stand-in for the 3-D Secure server and the card issuers' authentication pages (ACS). It keeps, in memory, the sales
// waiting on 3-D Secure (with the original request, read back by token with a hash keyed by the shared secret), the
// enrolment checks of cards (check digit and expiry), the PaRes the ACS gave after the cardholder authenticated, and
// marks a waiting sale processed once its PaRes is checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class ThreeDSServer : IHost
    {
        private const string SecretKey = "paylink-3ds-server-key";
        private readonly Dictionary<string, JObject> transactions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> paResponses = new Dictionary<string, JObject>();
        private readonly object sync = new object();

        public string Name => "3ds";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST")
            {
                return null;
            }
            var body = request.Body;
            lock (sync)
            {
                switch (request.Path)
                {
                    case "/CreateThreeDSTxn":
                        var txn = new JObject(body) { ["ThreeDSTxnGuid"] = Guid.NewGuid().ToString(), ["TxnStatus"] = 0 };
                        transactions[(string)txn["ThreeDSTxnGuid"]] = txn;
                        return Reply.Ok(new { Success = "Success", ThreeDSTrxn = txn });
                    case "/GetThreeDSTxn":
                        return GetTransaction(body);
                    case "/Check3DS":
                        string decline = Cards.Check((string)body["PAN"], (string)body["Expiry"]);
                        if (decline != null)
                        {
                            return Reply.Ok(new { Success = "Fail", ErrorMessage = "The card is not enrolled in 3-D Secure: " + decline });
                        }
                        string paReq = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                        sessions[paReq] = body;
                        return Reply.Ok(new { Success = "Success", AcsUrl = "http://" + request.Headers["Host"] + "/3ds/acs", PaReq = paReq, MD = (string)body["MD"], TermUrl = (string)body["ResponseUrl"] });
                    case "/acs":
                        JObject session;
                        if (!sessions.TryGetValue((string)body["PaReq"] ?? string.Empty, out session))
                        {
                            return Reply.Error(404, "Unknown PaReq");
                        }
                        sessions.Remove((string)body["PaReq"]);
                        string paRes = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                        paResponses[paRes] = new JObject { ["PaReq"] = body["PaReq"], ["PAN"] = session["PAN"] };
                        // The PaRes comes back at once as JSON, with no cardholder step; a real
                        // ACS shows its page to the cardholder and has the browser post PaRes and
                        // MD to the TermUrl.
                        return Reply.Ok(new { PaRes = paRes, MD = session["MD"] });
                    case "/Process3DS":
                        JObject authentication;
                        if (!paResponses.TryGetValue((string)body["PaRes"] ?? string.Empty, out authentication))
                        {
                            return Reply.Ok(new { Success = "Fail", ErrorMessage = "The 3-D Secure response is unknown or already used" });
                        }
                        paResponses.Remove((string)body["PaRes"]);
                        if (transactions.ContainsKey((string)body["ThreeDSId"] ?? string.Empty))
                        {
                            transactions[(string)body["ThreeDSId"]]["TxnStatus"] = 2;
                        }
                        // Authentication always succeeds here, with Status and VeResEnrolled fixed
                        // at Y, whereas 3-D Secure can also answer N, A or U.
                        return Reply.Ok(new
                        {
                            Success = "Success",
                            AcsEci = ((string)authentication["PAN"]).StartsWith("4") ? "05" : "02",
                            AuthenticationToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                            Xid = authentication["PaReq"],
                            VeResEnrolled = "Y",
                            Status = "Y"
                        });
                }
            }
            return null;
        }

        private Reply GetTransaction(JObject body)
        {
            string data = "DateTimeLocalTrxn=" + body["DateTimeLocalTrxn"] + "&MerchantId=" + body["MerchantID"];
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey)))
            {
                if (string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)).Select(b => b.ToString("X2"))) != (string)body["SecureHash"])
                {
                    return Reply.Ok(new { Success = "Fail", Message = "Invalid secure hash" });
                }
            }
            JObject txn;
            if (!transactions.TryGetValue((string)body["ThreeDSTxnGuid"] ?? string.Empty, out txn) || (string)txn["MerchantID"] != (string)body["MerchantID"])
            {
                return Reply.Ok(new { Success = "Fail", Message = "Unknown 3-D Secure transaction" });
            }
            if ((int)txn["TxnStatus"] == 0)
            {
                txn["TxnStatus"] = 1;
            }
            return Reply.Ok(new { Success = "Success", ThreeDSTrxn = txn });
        }
    }
}
