/*
 * OWIN middleware that logs each request before passing it on and logs the response after the rest
 * of the pipeline returns. Both entries carry an optional "[guid] " prefix taken from the
 * nodeTaskGuid header, so log lines of one task can be matched. Summaries are written at Info
 * level. Headers and the query string go at Debug, with the Authorization value masked.
 */
using Microsoft.Owin;
using NLog;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace HyperVAgent
{
    public class RequestLoggerMiddleware : OwinMiddleware
    {
        /// <summary>
        /// One static logger serves every request.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public RequestLoggerMiddleware(OwinMiddleware next)
		    : base(next)
		    {
        }

        public override async Task Invoke(IOwinContext context)
		    {
            string taskGuid = GetTaskGuidInformation(context);
			LogRequest(context, taskGuid);
			// No try/finally surrounds this await, so if a later component throws, the exception
			// propagates and no response line is written.
			await Next.Invoke(context);
			LogResponse(context, taskGuid);
		    }

        private static string GetTaskGuidInformation(IOwinContext context)
        {
            string taskGuid = ExtractTaskGuidFromHeaders(context);
            // With no usable header the prefix is empty. A header value "abc" yields "[abc] ", so
            // lines read "[abc] Request : ...".
            if (taskGuid is null)
                return "";
            return "[" + taskGuid + "] ";
        }

        private static void LogRequest(IOwinContext context, string taskGuidInformation)
        {
            var environment = context.Environment;
            // Fields come straight from OWIN environment keys and give the scheme, method, remote
            // and local endpoints, and the path.
            logger.Info("{0}Request : [{1}][{2}] {3}:{4} -> {5}:{6}\t'{7}'",
                taskGuidInformation,
                environment["owin.RequestScheme"],
                environment["owin.RequestMethod"],
                environment["server.RemoteIpAddress"],
                environment["server.RemotePort"],
                environment["server.LocalIpAddress"],
                environment["server.LocalPort"],
                environment["owin.RequestPath"]);
            logger.Debug("{0}Request headers:", taskGuidInformation);
            // The name test ignores case, so "authorization" is also logged as "***". Every other
            // header value is written in full.
            foreach (var header in context.Request.Headers.Keys)
                logger.Debug("{0}{1} : {2}", taskGuidInformation, header,
                    header.Equals("Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : context.Request.Headers[header]);
            if (context.Request.QueryString.HasValue)
            {
                logger.Debug("{0}Request query string:", taskGuidInformation);
                logger.Debug("{0}{1}", taskGuidInformation, context.Request.QueryString.ToString());
            }
        }

        private static void LogResponse(IOwinContext context, string taskGuidInformation)
        {
            var environment = context.Environment;
            // A reason phrase is optional in the OWIN environment, so an absent one logs as an
            // empty string rather than being looked up.
            logger.Info(
                "{0}Response: [{1}][{2}] {3}:{4} <- {5}:{6}\t[{7}] Response message: '{8}'",
                taskGuidInformation,
                environment["owin.RequestScheme"],
                environment["owin.RequestMethod"],
                environment["server.RemoteIpAddress"],
                environment["server.RemotePort"],
                environment["server.LocalIpAddress"],
                environment["server.LocalPort"],
                environment["owin.ResponseStatusCode"],
                environment.ContainsKey("owin.ResponseReasonPhrase") ? environment["owin.ResponseReasonPhrase"] : "");
            logger.Debug("{0}Response headers:", taskGuidInformation);
            foreach (var header in context.Response.Headers.Keys)
                logger.Debug("{0}{1} : {2}", taskGuidInformation, header, context.Response.Headers[header]);
        }

        /// <summary>
        /// Returns null when the header is absent, is sent with more or fewer than one value, or is
        /// empty. For example, two nodeTaskGuid values give null and therefore no prefix.
        /// </summary>
        internal static string ExtractTaskGuidFromHeaders(IOwinContext context)
        {
            if (!context.Request.Headers.TryGetValue("nodeTaskGuid", out var values))
                return null;
            if (values.Length != 1)
                return null;
            return string.IsNullOrEmpty(values[0]) ? null : values[0];
        }
    }
}
