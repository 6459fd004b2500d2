// Stand-in for the outside servers the middleware calls (billing and sign-in services etc.).
// One HttpListener; the first path segment picks the host. To add a host, write a class
// implementing IHost in its own file and register it in Program.Hosts below.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public interface IHost
    {
        // First path segment this host answers under, e.g. "sms".
        string Name { get; }

        // Returns null when the route is unknown.
        Reply Handle(HostRequest request);
    }

    public class HostRequest
    {
        public string Method;
        public string Path;               // rest of the path after the host segment, e.g. "/send"
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public JObject Body;              // empty object when there is no body; of an array, its first object
    }

    public class Reply
    {
        public int Status;
        public JToken Json;

        public static Reply Ok(object value)
        {
            return new Reply { Status = 200, Json = JToken.FromObject(value) };
        }

        public static Reply Error(int status, string message)
        {
            return new Reply { Status = status, Json = new JObject { ["Success"] = false, ["Message"] = message } };
        }
    }

    public static class Program
    {
        private static readonly Dictionary<string, IHost> Hosts = new Dictionary<string, IHost>(StringComparer.OrdinalIgnoreCase);

        private static void Register(IHost host)
        {
            Hosts.Add(host.Name, host);
        }

        public static void Main()
        {
            Register(new SmsGateway());
            Register(new BenefitGateway());
            Register(new IdentityServer());
            Register(new MtnMoMo());
            Register(new InvoiceCloud());
            Register(new PushService());
            Register(new BraroniaTokenization());
            Register(new ApplePay());
            Register(new TouchPoints());
            Register(new SamsungPay());
            Register(new CardSwitch());
            Register(new ThreeDSServer());
            Register(new MeezaGateway());
            Register(new WalletSystem());
            Register(new Upg());

            var port = Environment.GetEnvironmentVariable("HOSTS_PORT");
            var prefix = "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8090" : port) + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Hosts listening on " + prefix);
            Console.Out.Flush();

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = Dispatch(context.Request);
            }
            catch (Exception ex)
            {
                reply = Reply.Error(500, ex.Message);
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Hosts: could not answer: " + ex.Message);
            }
        }

        private static Reply Dispatch(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var trimmed = path.TrimStart('/');
            var slash = trimmed.IndexOf('/');
            var name = slash < 0 ? trimmed : trimmed.Substring(0, slash);
            var rest = slash < 0 ? "/" : trimmed.Substring(slash).TrimEnd('/');
            if (rest.Length == 0)
            {
                rest = "/";
            }

            IHost host;
            if (!Hosts.TryGetValue(name, out host))
            {
                return Reply.Error(404, "No host for " + path);
            }

            JObject body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                try
                {
                    var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
                    body = json as JObject ?? (JObject)json.First;
                }
                catch (JsonException ex)
                {
                    return Reply.Error(400, "Body is not a JSON object: " + ex.Message);
                }
            }

            var hostRequest = new HostRequest { Method = request.HttpMethod, Path = rest, Query = request.QueryString, Headers = request.Headers, Body = body };
            return host.Handle(hostRequest) ?? Reply.Error(404, "No route " + request.HttpMethod + " " + path);
        }
    }
}
