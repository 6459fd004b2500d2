// Stand-in for the identity server (sign-in service): keeps, in memory, the accounts registered
// through it, logs them in with their password, issues and checks tokens, and resets passwords.
using System;
using System.Collections.Generic;

namespace Hosts
{
    public class IdentityServer : IHost
    {
        private class Account
        {
            public string UserName;
            public string Password;
            public string Role;
        }

        private class Token
        {
            public string UserName;
            public string MerchantId;
            public string TerminalId;
        }

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        private readonly object sync = new object();

        public string Name => "identity";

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
                    case "/Register":
                        return Register((string)body["UserName"], (string)body["Password"], (int?)body["RoleType"]);
                    case "/UserLogin":
                        return Login((string)body["Username"], (string)body["Password"], (string)body["MerchantId"], (string)body["TerminalId"]);
                    case "/CheckToken":
                        return CheckToken((string)body["AuthToken"]);
                    case "/CheckMerchantIsRegisterRequest":
                        return Reply.Ok(new { Success = true, IsRegister = Find((string)body["UserName"]) != null });
                    case "/ResetUserPassword":
                        return ResetPassword((string)body["UserName"], (string)body["Password"]);
                    default:
                        return null;
                }
            }
        }

        private Account Find(string userName)
        {
            Account account;
            return userName != null && accounts.TryGetValue(userName, out account) ? account : null;
        }

        private Reply Register(string userName, string password, int? roleType)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return Reply.Ok(new { Success = false, Message = "UserName and Password are required" });
            }
            if (Find(userName) != null)
            {
                return Reply.Ok(new { Success = false, Message = "The user is already registered" });
            }
            var account = new Account { UserName = userName, Password = password, Role = roleType == 2 ? "Biller" : "Merchant" };
            accounts.Add(userName, account);
            return Reply.Ok(new { Success = true, account.Role, Name = userName, AuthToken = Issue(userName, null, null) });
        }

        private Reply Login(string userName, string password, string merchantId, string terminalId)
        {
            var account = Find(userName);
            if (account == null || account.Password != password)
            {
                return Reply.Ok(new { Success = false, Message = "Invalid user name or password" });
            }
            return Reply.Ok(new { Success = true, account.Role, Name = account.UserName, AuthToken = Issue(account.UserName, merchantId, terminalId) });
        }

        private Reply CheckToken(string authToken)
        {
            Token token;
            if (authToken == null || !tokens.TryGetValue(authToken, out token))
            {
                return Reply.Ok(new { Success = true, IsValid = false, Message = "The token is not valid" });
            }
            return Reply.Ok(new { Success = true, IsValid = true, token.UserName, token.MerchantId, token.TerminalId });
        }

        private Reply ResetPassword(string userName, string password)
        {
            var account = Find(userName);
            if (account == null || string.IsNullOrEmpty(password))
            {
                return Reply.Ok(new { Success = false, Message = "The user is not registered" });
            }
            account.Password = password;
            return Reply.Ok(new { Success = true });
        }

        private string Issue(string userName, string merchantId, string terminalId)
        {
            string value = Guid.NewGuid().ToString("N");
            tokens.Add(value, new Token { UserName = userName, MerchantId = merchantId, TerminalId = terminalId });
            return value;
        }
    }
}
