/*
 * Startup runs in a fixed order: it wires the request-context accessor, the registry configuration
 * and global initialization, then processes pending collects, and only then maps routes and starts
 * listening. Each request reads the body in full and gets a new service instance. Its arguments
 * are built by reflection, the operation is invoked, and the result is either streamed as bytes or
 * encoded as XML. Any failure becomes a 400 response carrying the inner error's message.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using DM2DNXWebBusiness;
using DM2WebLib;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using XmlManagedMsg;

namespace Backend
{
    /// <summary>
    /// Starts the indexing service: every IndexingService operation is served at POST /{OperationName}.
    /// The body is the XML of the operation's message argument; a string argument comes from the
    /// query string parameter of that name, and the query string also fills QueryParams.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Start returns once the server is listening; WaitForShutdown then blocks the main
            // thread until the host stops.
            Start(args).WaitForShutdown();
        }

        public static WebApplication Start(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddHttpContextAccessor();
            var app = builder.Build();

            // The accessor exists only in the built service provider, so this wiring has to follow
            // Build.
            DM2DNXWebBusiness.Web.HttpContext.Configure(app.Services.GetRequiredService<IHttpContextAccessor>());
            CVRegistryWrapper.Configure(app.Configuration);
            GlobalInitializer.Initialize("IndexingService", "Instance001", true);
            // This runs synchronously before any route is mapped, so no request is served until it
            // returns.
            SearchImpl.ProcessPendingCollects();

            // IsSpecialName drops property accessors such as those of QueryParams; GetMethods also
            // returns inherited public methods such as ToString, and these get routes too.
            foreach (MethodInfo operation in typeof(IndexingService).GetMethods().Where(m => !m.IsSpecialName))
            {
                app.MapPost("/" + operation.Name, context => Invoke(context, operation));
            }
            app.Start();
            return app;
        }

        private static async Task Invoke(Microsoft.AspNetCore.Http.HttpContext context, MethodInfo operation)
        {
            const string method = "Program:Invoke";
            object result;
            try
            {
                // The body is read even for operations that take only string arguments.
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                // A new instance per request keeps the QueryParams set below from reaching other
                // requests.
                IndexingService service = IndexingServiceFactory.CreateService();
                service.QueryParams = context.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                // Every non-string parameter is decoded from the same body into a new instance,
                // which needs a parameterless constructor; a query parameter that is absent gives
                // null.
                object[] arguments = operation.GetParameters().Select(p => p.ParameterType == typeof(string)
                    ? context.Request.Query[p.Name].FirstOrDefault()
                    : XMLDecoder.ReadXml(body, Activator.CreateInstance(p.ParameterType))).ToArray();
                result = operation.Invoke(service, arguments);
            }
            catch (Exception ex)
            {
                // Reflection wraps the operation's own exception in TargetInvocationException, so
                // the message sent back comes from the inner error.
                Exception error = (ex as TargetInvocationException)?.InnerException ?? ex;
                GlobalInitializer.getLogger().logException(method, error);
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsync(operation.Name + " failed: " + error.Message);
                return;
            }

            // A void or null result falls through to XML encoding, which yields an empty body with
            // status 200.
            if (result is Stream stream)
            {
                context.Response.ContentType = "application/octet-stream";
                using (stream)
                {
                    await stream.CopyToAsync(context.Response.Body);
                }
                return;
            }
            context.Response.ContentType = "application/xml";
            await context.Response.WriteAsync(XMLEncoder.encode(result));
        }
    }
}
