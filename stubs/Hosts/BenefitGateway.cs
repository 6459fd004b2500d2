// Stand-in for the BENEFIT payment gateway: keeps the tranportal accounts set up through POST /benefit/setup/account
// {Id, Password, ResourceKey, IV}. A payment initiation, POST /benefit/payment/API/hosted.htm [{id, trandata, responseURL,
// errorURL}] with trandata the payment AES-256-CBC encrypted with the account's resource key and IV, in hex, is refused
// for an unknown id, data it cannot decrypt, a wrong password or amount; else it keeps the payment and answers its page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class BenefitGateway : IHost
    {
        private class Account
        {
            public string Password;
            public string ResourceKey;
            public string IV;
        }

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> payments = new Dictionary<string, string>();
        private readonly object sync = new object();

        public string Name => "benefit";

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
                    case "/setup/account":
                        accounts[(string)body["Id"]] = new Account { Password = (string)body["Password"], ResourceKey = (string)body["ResourceKey"], IV = (string)body["IV"] };
                        return Reply.Ok(new { Success = true });
                    case "/payment/API/hosted.htm": return PaymentInit(body);
                    default: return null;
                }
            }
        }

        private Reply PaymentInit(JObject body)
        {
            Account account;
            if (!accounts.TryGetValue((string)body["id"] ?? string.Empty, out account))
            {
                return Fail("IPAY0100001", "Invalid tranportal id");
            }
            JObject payment;
            try
            {
                string hex = (string)body["trandata"];
                byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(Encoding.UTF8.GetBytes(account.ResourceKey), Encoding.UTF8.GetBytes(account.IV)))
                {
                    payment = (JObject)JArray.Parse(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length)))[0];
                }
            }
            catch (Exception)
            {
                return Fail("IPAY0100002", "The trandata could not be decrypted");
            }
            if ((string)payment["password"] != account.Password)
            {
                return Fail("IPAY0100003", "Invalid tranportal password");
            }
            decimal amount;
            if (!decimal.TryParse((string)payment["amt"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return Fail("IPAY0100011", "Invalid amount");
            }
            string paymentId = DateTime.Now.ToString("yyMMddHHmmssfff");
            payments[paymentId] = (string)payment["trackId"];
            return Reply.Ok(new[] { new { status = "1", result = "http://127.0.0.1:8090/benefit/pay?PaymentID=" + paymentId } });
        }

        private static Reply Fail(string error, string errorText)
        {
            return Reply.Ok(new[] { new { status = "2", error, errorText } });
        }
    }
}
