// Stand-in for the wallet system (PWMS, Meeza Digital wallets): keeps, in memory, the wallets opened
// through it with their balances, and the quick codes, transfers and requests to pay asked of it. A refund
// (ConfirmRefundTransfer) of a transfer it made (TahweelTxnId) takes from the receiving wallet (MID), up to what is left of
// the transfer, and gives back to the paying one.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class WalletSystem : IHost
    {
        private class Wallet
        {
            public string Id;
            public string Name;
            public decimal Balance;
        }

        private class KeptTransfer
        {
            public Wallet From;
            public Wallet To;
            public decimal Amount;
            public decimal Refunded;
        }

        private readonly Dictionary<string, Wallet> wallets = new Dictionary<string, Wallet>();
        private readonly List<JObject> quickCodes = new List<JObject>();
        private readonly List<JObject> requestsToPay = new List<JObject>();
        private readonly Dictionary<string, KeptTransfer> transfers = new Dictionary<string, KeptTransfer>();
        private readonly Random random = new Random();
        private readonly object sync = new object();
        private long lastTxnId = 1000;

        public string Name => "pwms";

        public Reply Handle(HostRequest request)
        {
            var body = request.Body;
            lock (sync)
            {
                if (request.Method == "GET" && request.Path == "/Wallet")
                {
                    return wallets.TryGetValue(request.Query["id"] ?? "", out var wallet) ? Reply.Ok(wallet) : Reply.Error(404, "No such wallet");
                }
                if (request.Method == "GET" && request.Path == "/RequestToPay")
                {
                    return Reply.Ok(requestsToPay.Where(r => (string)r["MobileNumber"] == request.Query["mobile"]));
                }
                if (request.Method != "POST")
                {
                    return null;
                }
                if (request.Path != "/OpenWallet" && (((int?)body["ChannelId"] ?? 0) <= 0 || string.IsNullOrEmpty((string)body["SecureHash"])))
                {
                    return Reply.Ok(new { Success = false, Message = "Unknown channel or unsigned request" });
                }
                switch (request.Path)
                {
                    case "/OpenWallet":
                        var opened = new Wallet { Id = (string)body["Id"], Name = (string)body["Name"], Balance = (decimal?)body["Balance"] ?? 0 };
                        wallets[opened.Id] = opened;
                        return Reply.Ok(new { Success = true, opened.Id, opened.Balance });
                    case "/GenerateQuickCode":
                        return GenerateQuickCode(body);
                    case "/M2MTransfer":
                        return Transfer(body);
                    case "/RequestToPay":
                        return RequestToPay(body);
                    case "/ConfirmRefundTransfer":
                        return Refund(body);
                    default:
                        return null;
                }
            }
        }

        private Reply GenerateQuickCode(JObject body)
        {
            if (!wallets.ContainsKey((string)body["MerchantId"] ?? ""))
            {
                return Reply.Ok(new { Success = false, Message = "The merchant has no wallet" });
            }
            string code;
            do
            {
                code = random.Next(10000000, 99999999).ToString();
            }
            while (quickCodes.Any(q => (string)q["QuickCode"] == code));
            var issued = (JObject)body.DeepClone();
            issued["QuickCode"] = code;
            quickCodes.Add(issued);
            return Reply.Ok(new { Success = true, QuickCode = code, Message = "Quick code issued" });
        }

        private Reply Transfer(JObject body)
        {
            decimal amount = (decimal?)body["Amount"] ?? 0;
            if (!wallets.TryGetValue((string)body["MID"] ?? "", out var from) || !wallets.TryGetValue((string)body["To"] ?? "", out var to))
            {
                return Reply.Ok(new { Success = false, Message = "Unknown wallet" });
            }
            if (amount <= 0 || from.Balance < amount)
            {
                return Reply.Ok(new { Success = false, Message = "Insufficient wallet balance" });
            }
            from.Balance -= amount;
            to.Balance += amount;
            long txnId = ++lastTxnId;
            transfers["M2M" + txnId] = new KeptTransfer { From = from, To = to, Amount = amount };
            return Reply.Ok(new { Success = true, Message = "Approved", PWMSTxnId = txnId.ToString(), ExternalTxnId = "M2M" + txnId });
        }

        private Reply Refund(JObject body)
        {
            decimal amount = (decimal?)body["Amount"] ?? 0;
            if (!transfers.TryGetValue((string)body["TahweelTxnId"] ?? "", out var transfer) || transfer.To.Id != (string)body["MID"])
            {
                return Reply.Ok(new { Success = false, Message = "The merchant's wallet did not receive this transaction" });
            }
            if (amount <= 0 || amount > transfer.Amount - transfer.Refunded || amount > transfer.To.Balance)
            {
                return Reply.Ok(new { Success = false, Message = "Invalid refund amount" });
            }
            transfer.Refunded += amount;
            transfer.To.Balance -= amount;
            transfer.From.Balance += amount;
            return Reply.Ok(new { Success = true, Message = "Refunded", ExternalTxnId = "RF" + ++lastTxnId, TxnDate = DateTime.Now.ToString("yyyyMMddHHmmss"),
                ReceiverAccountNumber = transfer.From.Id, ReceiverName = transfer.From.Name, ReceiverScheme = "Meeza Digital" });
        }

        private Reply RequestToPay(JObject body)
        {
            if (!wallets.TryGetValue((string)body["MobileNumber"] ?? "", out var payer))
            {
                return Reply.Ok(new { Success = false, Message = "The mobile number has no wallet" });
            }
            if (((decimal?)body["Amount"] ?? 0) <= 0 && string.IsNullOrEmpty((string)body["ISOQR"]))
            {
                return Reply.Ok(new { Success = false, Message = "Invalid amount" });
            }
            wallets.TryGetValue((string)body["MID"] ?? "", out var merchant);
            var sent = (JObject)body.DeepClone();
            sent["SystemReference"] = ++lastTxnId;
            requestsToPay.Add(sent);
            return Reply.Ok(new { Success = true, Message = "Request to pay sent", SystemReference = lastTxnId, ReceiverName = payer.Name,
                ReceiverScheme = "Meeza Digital", MName = merchant?.Name, ISOQR = (string)body["ISOQR"] });
        }
    }
}
