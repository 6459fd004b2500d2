// Stand-in for the SMS gateway: records the messages it is asked to send, in memory,
// and lists them back so tests can read what was sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hosts
{
    public class SmsGateway : IHost
    {
        private class Message
        {
            public string MessageId { get; set; }
            public string Mobile { get; set; }
            public string Text { get; set; }
            public string Sender { get; set; }
            public string Received { get; set; }
        }

        private readonly List<Message> messages = new List<Message>();
        private readonly object sync = new object();

        public string Name => "sms";

        public Reply Handle(HostRequest request)
        {
            if (request.Method == "POST" && request.Path == "/send")
            {
                return Send(request);
            }
            if (request.Method == "GET" && request.Path == "/messages")
            {
                return List(request.Query["mobile"]);
            }
            return null;
        }

        private Reply Send(HostRequest request)
        {
            var mobile = (string)request.Body["Mobile"];
            var text = (string)request.Body["Text"];
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(text))
            {
                return Reply.Error(400, "Mobile and Text are required");
            }
            var message = new Message
            {
                MessageId = Guid.NewGuid().ToString(),
                Mobile = mobile,
                Text = text,
                Sender = (string)request.Body["Sender"],
                Received = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
            };
            lock (sync)
            {
                messages.Add(message);
            }
            return Reply.Ok(new { Success = true, message.MessageId });
        }

        private Reply List(string mobile)
        {
            lock (sync)
            {
                var found = messages.Where(m => string.IsNullOrEmpty(mobile) || m.Mobile == mobile).ToList();
                return Reply.Ok(found);
            }
        }
    }
}
