// Stand-in for the MTN MoMo API: issues access tokens to API users and keeps, in memory, the
// authorizations (bc-authorize) asked of it, by their auth_req_id, and the requests to pay, transfers
// and refunds asked of it (202), by their X-Reference-Id, whose status it reports: a payer or payee
// whose number is not all digits fails (PAYER_NOT_FOUND / PAYEE_NOT_FOUND), as does a refund of a
// request to pay it does not know or beyond what is left of it; the others succeed.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class MtnMoMo : IHost
    {
        private class Authorization
        {
            public string AuthReqId;
            public string Msisdn;
            public string ReferenceId;
            public string Status;
        }

        private class Payment
        {
            public string Kind;
            public JObject Body;
            public decimal Amount;
            public decimal Refunded;
            public string Status;
            public string Reason;
        }

        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["/collection/v1_0/requesttopay"] = "payer",
            ["/disbursement/v1_0/transfer"] = "payee",
            ["/disbursement/v1_0/refund"] = "refund"
        };

        private readonly Dictionary<string, Payment> payments = new Dictionary<string, Payment>();
        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly Dictionary<string, Authorization> authorizations = new Dictionary<string, Authorization>();
        private readonly object sync = new object();

        public string Name => "momo";

        public Reply Handle(HostRequest request)
        {
            lock (sync)
            {
                if (request.Method == "POST" && (request.Path == "/collection/token" || request.Path == "/disbursement/token"))
                {
                    // Any Basic credentials get a token here, and the Ocp-Apim-Subscription-Key
                    // and X-Target-Environment headers that the MoMo API requires are never read.
                    return Token(request.Headers["Authorization"]);
                }
                if (!IsAuthorized(request.Headers["Authorization"]))
                {
                    return Fail(401, "Access token is missing or invalid");
                }
                if (request.Method == "POST" && request.Path == "/collection/v1_0/bc-authorize")
                {
                    return Authorize((string)request.Body["login_hint"], request.Headers["X-Reference-Id"]);
                }
                if (request.Method == "POST" && Kinds.ContainsKey(request.Path))
                {
                    return Create(Kinds[request.Path], request.Body, request.Headers["X-Reference-Id"]);
                }
                int slash = request.Path.LastIndexOf('/');
                Payment payment;
                if (request.Method == "GET" && slash > 0 && Kinds.ContainsKey(request.Path.Substring(0, slash))
                    && payments.TryGetValue(request.Path.Substring(slash + 1), out payment) && payment.Kind == Kinds[request.Path.Substring(0, slash)])
                {
                    var status = (JObject)payment.Body.DeepClone();
                    status["financialTransactionId"] = Math.Abs(request.Path.GetHashCode()).ToString();
                    status["status"] = payment.Status;
                    if (payment.Reason != null)
                    {
                        status["reason"] = payment.Reason;
                    }
                    return new Reply { Status = 200, Json = status };
                }
                return request.Method == "GET" ? Fail(404, "RESOURCE_NOT_FOUND") : null;
            }
        }

        private Reply Token(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ") || authorization.Length <= "Basic ".Length)
            {
                return Fail(401, "API user credentials are missing");
            }
            string token = Guid.NewGuid().ToString("N");
            // Tokens are never removed, so a token stays valid for the life of the process, even
            // though the reply says it expires in 3600 seconds.
            accessTokens.Add(token);
            return Reply.Ok(new { access_token = token, token_type = "access_token", expires_in = 3600 });
        }

        private bool IsAuthorized(string authorization)
        {
            return authorization != null && authorization.StartsWith("Bearer ") && accessTokens.Contains(authorization.Substring("Bearer ".Length));
        }

        private Reply Authorize(string loginHint, string referenceId)
        {
            if (loginHint == null || !loginHint.StartsWith("ID:") || !loginHint.EndsWith("/MSISDN"))
            {
                return Fail(400, "login_hint must be ID:{msisdn}/MSISDN");
            }
            var authorization = new Authorization
            {
                AuthReqId = Guid.NewGuid().ToString(),
                Msisdn = loginHint.Substring(3, loginHint.Length - "ID:".Length - "/MSISDN".Length),
                ReferenceId = referenceId,
                Status = "PENDING"
            };
            authorizations.Add(authorization.AuthReqId, authorization);
            return Reply.Ok(new { auth_req_id = authorization.AuthReqId, interval = 5, expires_in = 600 });
        }

        private Reply Create(string kind, JObject body, string referenceId)
        {
            Guid id;
            decimal amount;
            if (!Guid.TryParse(referenceId, out id))
            {
                return Fail(400, "X-Reference-Id must be a UUID");
            }
            if (payments.ContainsKey(referenceId))
            {
                return Fail(409, "RESOURCE_ALREADY_EXIST");
            }
            if (!decimal.TryParse((string)body["amount"], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out amount)
                || amount <= 0 || string.IsNullOrEmpty((string)body["currency"]))
            {
                return Fail(400, "amount and currency are required");
            }
            // The status is final as soon as the payment is created, so a poll never sees PENDING,
            // which the MoMo API reports while the payer has yet to approve.
            var payment = new Payment { Kind = kind, Body = body, Amount = amount, Status = "SUCCESSFUL" };
            if (kind == "refund")
            {
                Payment original;
                if (!payments.TryGetValue((string)body["referenceIdToRefund"] ?? string.Empty, out original) || original.Kind != "payer"
                    || original.Status != "SUCCESSFUL")
                {
                    payment.Status = "FAILED";
                    payment.Reason = "PAYMENT_NOT_FOUND";
                }
                else if (original.Refunded + amount > original.Amount)
                {
                    payment.Status = "FAILED";
                    payment.Reason = "NOT_ALLOWED";
                }
                else
                {
                    original.Refunded += amount;
                }
            }
            else
            {
                string party = (string)body[kind]?["partyId"];
                if (string.IsNullOrEmpty(party) || !System.Linq.Enumerable.All(party, char.IsDigit))
                {
                    payment.Status = "FAILED";
                    payment.Reason = kind.ToUpperInvariant() + "_NOT_FOUND";
                }
            }
            payments.Add(referenceId, payment);
            return new Reply { Status = 202, Json = new JObject() };
        }

        private static Reply Fail(int status, string message)
        {
            return new Reply { Status = status, Json = new JObject { ["message"] = message } };
        }
    }
}
