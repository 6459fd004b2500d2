// Stand-in for IIS: listens with HttpListener and hands each request to System.Web (HttpRuntime) in an
// application domain created for the web root, so Web.config handlers and Global.asax run as under IIS.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace WebHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("WEBHOST_PORT"), out var p) ? p : 8080;
            var exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var root = Path.GetDirectoryName(exeDir);
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--root") root = args[i + 1];
                else { Console.Error.WriteLine("usage: WebHost.exe [--port 8080] [--root <webRoot>]"); return 2; }
            }
            root = Path.GetFullPath(root);

            var host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", root);
            var listener = new HttpListener();
            // Binds only the loopback address, so unlike an IIS binding the site cannot be reached
            // from another machine.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"WebHost listening on http://127.0.0.1:{port}/");

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        static void Serve(AppHost host, HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                var headers = new string[request.Headers.Count][];
                for (var i = 0; i < headers.Length; i++)
                    headers[i] = new[] { request.Headers.GetKey(i), request.Headers.Get(i) };

                var reply = host.Process(new RequestData
                {
                    Verb = request.HttpMethod,
                    Path = request.Url.AbsolutePath,
                    Query = request.Url.Query.TrimStart('?'),
                    RawUrl = request.RawUrl,
                    Headers = headers,
                    Body = body,
                    RemoteAddress = request.RemoteEndPoint?.Address.ToString() ?? "127.0.0.1",
                    RemotePort = request.RemoteEndPoint?.Port ?? 0,
                    LocalPort = request.LocalEndPoint?.Port ?? 0,
                });

                response.StatusCode = reply.Status;
                response.StatusDescription = reply.StatusText ?? "";
                foreach (var h in reply.Headers)
                {
                    if (string.Equals(h[0], "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(h[0], "Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = h[1];
                    else if (string.Equals(h[0], "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
                    else if (string.Equals(h[0], "Connection", StringComparison.OrdinalIgnoreCase)) continue;
                    else response.AddHeader(h[0], h[1]);
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { response.StatusCode = 500; } catch { }
            }
            finally
            {
                try { response.Close(); } catch { }
            }
        }
    }

    [Serializable]
    public class RequestData
    {
        public string Verb, Path, Query, RawUrl, RemoteAddress;
        public string[][] Headers;
        public byte[] Body;
        public int RemotePort, LocalPort;
    }

    [Serializable]
    public class ResponseData
    {
        public int Status = 200;
        public string StatusText = "OK";
        public string[][] Headers = new string[0][];
        public byte[] Body = new byte[0];
    }

    // Lives in the web application's domain; the listener calls it across the domain boundary.
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;

        public ResponseData Process(RequestData data)
        {
            var wr = new WorkerRequest(data);
            System.Web.HttpRuntime.ProcessRequest(wr);
            wr.Done.WaitOne();
            return wr.Result();
        }
    }
}
