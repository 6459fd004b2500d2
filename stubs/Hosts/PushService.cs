// Stand-in for the push notification service (Firebase-style) that sends to the merchant app:
// records the notifications it is asked to send, in memory, and lists them back so tests can
// read what was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class PushService : IHost
    {
        private readonly List<JObject> sent = new List<JObject>();
        private readonly object sync = new object();

        public string Name => "push";

        public Reply Handle(HostRequest request)
        {
            if (request.Method == "POST" && request.Path == "/send")
            {
                if (string.IsNullOrEmpty((string)request.Body["Token"]) || string.IsNullOrEmpty((string)request.Body["Message"]))
                {
                    return Reply.Error(400, "Token and Message are required");
                }
                var notification = (JObject)request.Body.DeepClone();
                notification["MessageId"] = Guid.NewGuid().ToString();
                lock (sync)
                {
                    sent.Add(notification);
                }
                return Reply.Ok(new { Success = true, MessageId = (string)notification["MessageId"] });
            }
            if (request.Method == "GET" && request.Path == "/messages")
            {
                var token = request.Query["token"];
                lock (sync)
                {
                    return Reply.Ok(sent.Where(n => string.IsNullOrEmpty(token) || (string)n["Token"] == token).ToList());
                }
            }
            return null;
        }
    }
}
