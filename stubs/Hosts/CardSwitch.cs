// Stand-in for the card switch (NPG): answers ISO 8583 messages, posted as JSON, from the card data and its own memory.
// A card is approved when its check digit is right and it has not expired (Expiry is YYMM); each card it has not seen
// opens with a balance of 5000.00 (500000 minor units). Sales (1200) and authorisations (1100) take from that balance,
// a balance inquiry (1100, processing code 31) reads it, and the authorisations it gave are kept by their RRN so that
// a completion (1220) captures one, up to its amount, and a reversal (1420) gives its amount back. The sales, and the completions,
// are kept by their RRN too: a refund (1200, processing code 20) of one (OriginalRRN, leading zeros or not) gives back to its card up to what is left of it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hosts
{
    public class CardSwitch : IHost
    {
        private class Authorization
        {
            public string Pan;
            public long Amount;
            public bool Open = true;
            public long Refunded;
        }

        private const long OpeningBalance = 500000;
        private readonly Dictionary<string, long> balances = new Dictionary<string, long>();
        private readonly Dictionary<string, Authorization> authorizations = new Dictionary<string, Authorization>();
        private readonly Dictionary<string, Authorization> sales = new Dictionary<string, Authorization>();
        private readonly Random random = new Random();
        private readonly object sync = new object();
        private long lastRrn = DateTime.Now.Ticks / 10000000 % 100000000;

        public string Name => "npg";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST" || request.Path != "/transaction")
            {
                return null;
            }
            var body = request.Body;
            string mti = (string)body["MTI"];
            string pan = (string)body["PAN"];
            long amount = (long?)body["Amount"] ?? 0;
            lock (sync)
            {
                if (mti == "1220" || mti == "1420")
                {
                    Authorization auth;
                    if (!authorizations.TryGetValue((string)body["OriginalRRN"] ?? string.Empty, out auth))
                    {
                        return Answer("25", "Unable to locate the original transaction");
                    }
                    if (!auth.Open)
                    {
                        return Answer("12", "The authorisation is already completed or reversed");
                    }
                    if (!string.IsNullOrEmpty(pan) && pan != auth.Pan)
                    {
                        return Answer("14", "The card is not the authorised card");
                    }
                    if (mti == "1220" && (amount <= 0 || amount > auth.Amount))
                    {
                        return Answer("13", "Invalid amount");
                    }
                    auth.Open = false;
                    balances[auth.Pan] += mti == "1220" ? auth.Amount - amount : auth.Amount;
                    return Approve(null, mti == "1220" ? new Authorization { Pan = auth.Pan, Amount = amount, Open = false } : null);
                }
                if (mti == "1200" && ((string)body["ProcessingCode"] ?? string.Empty).StartsWith("20"))
                {
                    return Refund((string)body["OriginalRRN"], pan, amount);
                }
                string decline = Cards.Check(pan, (string)body["Expiry"]);
                if (decline != null)
                {
                    return Answer(decline == Cards.Expired ? "54" : "14", decline);
                }
                long balance;
                if (!balances.TryGetValue(pan, out balance))
                {
                    balance = balances[pan] = OpeningBalance;
                }
                if (mti == "1100" && ((string)body["ProcessingCode"] ?? string.Empty).StartsWith("31"))
                {
                    return Approve(balance, null);
                }
                if (mti != "1100" && mti != "1200")
                {
                    return Answer("12", "Invalid transaction");
                }
                if (amount <= 0)
                {
                    return Answer("13", "Invalid amount");
                }
                if (amount > balance)
                {
                    return Answer("51", "Insufficient funds");
                }
                balances[pan] = balance - amount;
                var approved = new Authorization { Pan = pan, Amount = amount, Open = mti == "1100" };
                return Approve(null, approved);
            }
        }

        private Reply Refund(string originalRrn, string pan, long amount)
        {
            Authorization sale;
            long rrn;
            if (!long.TryParse(originalRrn, out rrn) || !sales.TryGetValue(rrn.ToString("D12"), out sale))
            {
                return Answer("25", "Unable to locate the original transaction");
            }
            if (!string.IsNullOrEmpty(pan) && pan != sale.Pan)
            {
                return Answer("14", "The card is not the card of the sale");
            }
            if (amount <= 0 || amount > sale.Amount - sale.Refunded)
            {
                return Answer("13", "Invalid amount");
            }
            sale.Refunded += amount;
            balances[sale.Pan] += amount;
            return Approve(null, null);
        }

        private Reply Approve(long? balance, Authorization authorization)
        {
            string rrn = (++lastRrn).ToString("D12");
            if (authorization != null)
            {
                (authorization.Open ? authorizations : sales)[rrn] = authorization;
            }
            return Reply.Ok(new { ActionCode = "00", Message = "Approved", Amount = balance, AuthCode = random.Next(0, 1000000).ToString("D6"), RRN = rrn });
        }

        private static Reply Answer(string actionCode, string message)
        {
            return Reply.Ok(new { ActionCode = actionCode, Message = message });
        }
    }

    /// <summary>The card checks the card stand-ins share.</summary>
    public static class Cards
    {
        public const string Expired = "Expired card";

        /// <summary>Null for a card with a right check digit (Luhn) that has not expired (YYMM); otherwise the reason.</summary>
        public static string Check(string pan, string expiry)
        {
            if (string.IsNullOrEmpty(pan) || pan.Length < 12 || !pan.All(char.IsDigit)
                || pan.Reverse().Select((c, i) => i % 2 == 0 ? c - '0' : ((c - '0') * 2 > 9 ? (c - '0') * 2 - 9 : (c - '0') * 2)).Sum() % 10 != 0)
            {
                return "Invalid card number";
            }
            int yy, mm;
            if (expiry == null || expiry.Length != 4 || !int.TryParse(expiry.Substring(0, 2), out yy) || !int.TryParse(expiry.Substring(2), out mm) || mm < 1 || mm > 12
                || new DateTime(2000 + yy, mm, 1).AddMonths(1) <= DateTime.Today)
            {
                return Expired;
            }
            return null;
        }
    }
}
