/*
 * Serves POST requests by choosing an operation class from the last path segment. FindService uses
 * reflection to pick a concrete, non-generic class in the allowed namespaces that derives from
 * CubeOperationBase. OperationBaseOf walks the base chain to find that closed base, and its first
 * type argument is the request type the JSON body is read into. ExecuteOperation is invoked on a
 * new instance, and its result is written back as JSON.
 */
using Common.Constants;
using Framework.Core;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace SOLRANEX.PayLinkManagement
{
    /// <summary>
    /// POST /api/{Service}: creates the closed service class of that name, reads the JSON body into its
    /// request type, runs ExecuteOperation and writes the response as JSON.
    /// </summary>
    public class ServiceHandler : IHttpHandler
    {
        /// <summary>
        /// ASP.NET may reuse one instance across requests; the handler holds no instance fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            // The trailing slash is trimmed, so "/api/SendReceipt/" resolves like
            // "/api/SendReceipt". The lookup comes before the method check, so an unknown name
            // gives 404 even for GET.
            Type serviceType = FindService(context.Request.Path.TrimEnd('/').Split('/').Last());
            if (serviceType == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 405;
                return;
            }
            // For SendReceipt, the closed base CubeOperationBase<SendtransactionReceiptReq,
            // SendtransactionReceiptRes> yields SendtransactionReceiptReq.
            Type requestType = OperationBaseOf(serviceType).GetGenericArguments()[0];
            object request;
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    request = JsonConvert.DeserializeObject(reader.ReadToEnd(), requestType);
                }
            }
            catch (JsonException)
            {
                // Only JSON parse errors map to 400; any other exception propagates.
                context.Response.StatusCode = 400;
                context.Response.Write(JsonConvert.SerializeObject(new { Success = false, Message = MwServerConstants.InvalidRequest }));
                return;
            }
            object service = Activator.CreateInstance(serviceType);
            // The public ExecuteOperation overload taking exactly the request type is called.
            // Exceptions thrown inside it arrive wrapped in TargetInvocationException by
            // reflection.
            object response = serviceType.GetMethod("ExecuteOperation", new[] { requestType }).Invoke(service, new[] { request });
            context.Response.Write(JsonConvert.SerializeObject(response));
        }

        /// <summary>The closed service classes: non-generic classes of the service namespaces built on CubeOperationBase.</summary>
        private static Type FindService(string name)
        {
            // All assembly types are scanned on every request, and the name match is
            // case-sensitive. If two allowed namespaces hold the same class name, the first type
            // found wins.
            return typeof(ServiceHandler).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && t.IsClass && !t.IsAbstract && !t.IsGenericType
                && (t.Namespace == "SOLRANEX.PayLinkManagement" || t.Namespace == "Framework.PayLinkManagement" || t.FullName == "Framework.Core.MomoPayGetTransferStatusService")
                && OperationBaseOf(t) != null);
        }

        private static Type OperationBaseOf(Type type)
        {
            // Returns the nearest CubeOperationBase<,> closure above the type, or null when there
            // is none.
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CubeOperationBase<,>))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
