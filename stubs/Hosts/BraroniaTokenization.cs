// Stand-in for the Braronia card-tokenization service: keeps, in memory and per merchant API key, the
// payment sessions it opened for customers and the cards saved in those sessions (Token/SaveCard is
// what its hosted card form calls), and lists a customer's saved cards within one of their sessions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hosts
{
    public class BraroniaTokenization : IHost
    {
        private class Session
        {
            public string ApiKey;
            public string CustomerId;
            public decimal Amount;
        }

        private class Card
        {
            public string ApiKey;
            public string CustomerId;
            public string CardId;
            public string DisplayName;
        }

        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly List<Card> cards = new List<Card>();
        private readonly object sync = new object();

        public string Name => "tokenization";

        public Reply Handle(HostRequest request)
        {
            if (request.Method != "POST")
            {
                return null;
            }
            string apiKey = request.Headers["ApiKey"];
            if (string.IsNullOrEmpty(apiKey))
            {
                return Reply.Error(401, "ApiKey header is missing");
            }
            lock (sync)
            {
                switch (request.Path)
                {
                    case "/Token/CreateUserPaymentSession":
                        return CreateSession(apiKey, (string)request.Body["CustomerId"], (decimal?)request.Body["Amount"] ?? 0);
                    case "/Token/SaveCard":
                        return SaveCard(apiKey, (string)request.Body["SessionId"], (string)request.Body["CardNumber"]);
                    case "/Token/GetAllCards":
                        return GetAllCards(apiKey, (string)request.Body["SessionId"], (string)request.Body["CustomerId"]);
                }
            }
            return null;
        }

        private Reply CreateSession(string apiKey, string customerId, decimal amount)
        {
            if (string.IsNullOrEmpty(customerId) || amount <= 0)
            {
                return Reply.Ok(new { Success = false, Message = "CustomerId and a positive Amount are required" });
            }
            string sessionId = Guid.NewGuid().ToString("N");
            sessions.Add(sessionId, new Session { ApiKey = apiKey, CustomerId = customerId, Amount = amount });
            return Reply.Ok(new { Success = true, SessionId = sessionId });
        }

        private Session Find(string apiKey, string sessionId)
        {
            Session session;
            return sessionId != null && sessions.TryGetValue(sessionId, out session) && session.ApiKey == apiKey ? session : null;
        }

        private Reply SaveCard(string apiKey, string sessionId, string cardNumber)
        {
            var session = Find(apiKey, sessionId);
            if (session == null || string.IsNullOrEmpty(cardNumber) || cardNumber.Length < 12)
            {
                return Reply.Ok(new { Success = false, Message = "Unknown session or invalid card number" });
            }
            var card = new Card
            {
                ApiKey = apiKey,
                CustomerId = session.CustomerId,
                CardId = Guid.NewGuid().ToString("N"),
                DisplayName = cardNumber.Substring(0, 6) + "******" + cardNumber.Substring(cardNumber.Length - 4)
            };
            cards.Add(card);
            return Reply.Ok(new { Success = true, card.CardId, card.DisplayName });
        }

        private Reply GetAllCards(string apiKey, string sessionId, string customerId)
        {
            var session = Find(apiKey, sessionId);
            if (session == null || session.CustomerId != customerId)
            {
                return Reply.Ok(new { Success = false, Message = "The session is not this customer's" });
            }
            var found = cards.Where(c => c.ApiKey == apiKey && c.CustomerId == customerId).Select(c => new { c.CardId, c.DisplayName }).ToList();
            return Reply.Ok(new { Success = true, cardsLists = found });
        }
    }
}
