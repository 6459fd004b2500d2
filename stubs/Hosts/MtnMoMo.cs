// Stand-in for the MTN MoMo API: issues access tokens to API users and keeps, in memory, the
// authorizations (bc-authorize) asked of it, by their auth_req_id.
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

        private readonly HashSet<string> accessTokens = new HashSet<string>();
        private readonly Dictionary<string, Authorization> authorizations = new Dictionary<string, Authorization>();
        private readonly object sync = new object();

        public string Name => "momo";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST")
            {
                return null;
            }
            lock (sync)
            {
                if (request.Path == "/collection/token")
                {
                    return Token(request.Headers["Authorization"]);
                }
                if (!IsAuthorized(request.Headers["Authorization"]))
                {
                    return Fail(401, "Access token is missing or invalid");
                }
                if (request.Path == "/collection/v1_0/bc-authorize")
                {
                    return Authorize((string)request.Body["login_hint"], request.Headers["X-Reference-Id"]);
                }
                return null;
            }
        }

        private Reply Token(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ") || authorization.Length <= "Basic ".Length)
            {
                return Fail(401, "API user credentials are missing");
            }
            string token = Guid.NewGuid().ToString("N");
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

        private static Reply Fail(int status, string message)
        {
            return new Reply { Status = status, Json = new JObject { ["message"] = message } };
        }
    }
}
