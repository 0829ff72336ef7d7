/*
 * Turns unhandled Web API action exceptions into a trace log entry and, for AppException only, a
 * 500 response. OnException first logs through an NLogger trace writer, with the controller type,
 * action name and exception, and then builds the response. Exceptions of any other type leave
 * context.Response untouched.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Tracing;
using HyperVAgent.Exceptions;
using HyperVAgent.Logging;

namespace HyperVAgent.ActionFilters
{
    public class GlobalExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            ConfigureTraceLog(context);
            ConfigureExceptions(context);
        }

        private void ConfigureTraceLog(HttpActionExecutedContext context)
        {
            // Each call puts a new NLogger in place of the ITraceWriter in GlobalConfiguration
            // before writing, so GetTraceWriter on the next line returns that NLogger.
            GlobalConfiguration.Configuration.Services.Replace(typeof(System.Web.Http.Tracing.ITraceWriter), new NLogger());
            GlobalConfiguration.Configuration.Services.GetTraceWriter().Error(context.Request, "Controller : " + context.ActionContext.ControllerContext.ControllerDescriptor.ControllerType.FullName + Environment.NewLine + "Action : " + context.ActionContext.ActionDescriptor.ActionName, context.Exception);
        }

        private void ConfigureExceptions(HttpActionExecutedContext context)
        {
            // AppException and its subclasses get a custom response. For example, the message
            // "Disk\r\nlocked" gives the reason phrase "Internal Server Error. Disk  locked", with
            // two spaces.
            if (!(context.Exception is AppException exception))
                return;
            context.Response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                // A reason phrase may not hold a line break.
                ReasonPhrase = "Internal Server Error. " + exception.Message.Replace('\r', ' ').Replace('\n', ' '),
            };
        }
    }
}
