// Stand-in for IIS: the per-request bridge between the HttpListener request and System.Web's HttpRuntime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    public class WorkerRequest : SimpleWorkerRequest
    {
        readonly RequestData req;
        readonly string[] known = new string[RequestHeaderMaximum];
        readonly List<string[]> unknown = new List<string[]>();
        readonly List<string[]> outHeaders = new List<string[]>();
        readonly MemoryStream outBody = new MemoryStream();
        int status = 200;
        string statusText = "OK";
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(RequestData r) : base(r.Path.TrimStart('/'), r.Query, TextWriter.Null)
        {
            req = r;
            foreach (var h in r.Headers)
            {
                var i = GetKnownRequestHeaderIndex(h[0]);
                if (i >= 0) known[i] = h[1];
                else unknown.Add(h);
            }
        }

        public override string GetHttpVerbName() => req.Verb;
        public override string GetUriPath() => req.Path;
        public override string GetFilePath() => req.Path;
        /// <summary>
        /// Path info is always empty, so unlike IIS no trailing path after a handler file, as in
        /// /a.ashx/more, is split off; the whole path counts as the file path.
        /// </summary>
        public override string GetPathInfo() => "";
        public override string GetRawUrl() => req.RawUrl;
        public override string GetQueryString() => req.Query;
        public override string GetRemoteAddress() => req.RemoteAddress;
        public override int GetRemotePort() => req.RemotePort;
        public override string GetLocalAddress() => "127.0.0.1";
        public override int GetLocalPort() => req.LocalPort;
        public override string GetKnownRequestHeader(int index) => known[index];

        public override string GetUnknownRequestHeader(string name)
        {
            foreach (var h in unknown)
                if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)) return h[1];
            return null;
        }

        public override string[][] GetUnknownRequestHeaders() => unknown.ToArray();
        public override byte[] GetPreloadedEntityBody() => req.Body;
        public override int GetPreloadedEntityBodyLength() => req.Body.Length;
        public override int GetTotalEntityBodyLength() => req.Body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            status = statusCode;
            statusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) =>
            outHeaders.Add(new[] { GetKnownResponseHeaderName(index), value });

        public override void SendUnknownResponseHeader(string name, string value) =>
            outHeaders.Add(new[] { name, value });

        public override void SendResponseFromMemory(byte[] data, int length) => outBody.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename))
            {
                f.Seek(offset, SeekOrigin.Begin);
                var buf = new byte[length < 0 ? f.Length - offset : length];
                var n = f.Read(buf, 0, buf.Length);
                outBody.Write(buf, 0, n);
            }
        }

        /// <summary>
        /// Flushes do nothing: output collects in memory and reaches the client only after
        /// EndOfRequest, whereas IIS sends flushed output as it goes.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() => Done.Set();

        public ResponseData Result() => new ResponseData
        {
            Status = status,
            StatusText = statusText,
            Headers = outHeaders.ToArray(),
            Body = outBody.ToArray(),
        };
    }
}
