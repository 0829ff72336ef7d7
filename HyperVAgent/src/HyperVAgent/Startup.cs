/*
 * Builds the OWIN pipeline: request logging, then OAuth bearer tokens issued at /token, then Web
 * API. Web API gets Swagger, JSON-only indented output, the HTTPS-only handler, a global Authorize
 * filter, attribute routes and the exception filter. DiscUtils VHD and VHDX support is registered
 * before the pipeline starts handling requests.
 */
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.DataProtection;
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using System.Web.Http;
using HyperVAgent.ActionFilters;
using Microsoft.Owin;
using Microsoft.Owin.Extensions;
using Microsoft.Owin.Builder;

using Owin;
using System;
using DiscUtils.Setup;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using NLog;
using HyperVAgent.Logging;
using System.Reflection;
using DiscUtils.Vhd;
using DiscUtils.Vhdx;

[assembly: OwinStartup(typeof(HyperVAgent.Startup))]
namespace HyperVAgent
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();
            SwaggerConfig.Register(config);

            // Added first so it sees every request, token requests included, and logs each
            // response after all later components finish.
            app.Use<RequestLoggerMiddleware>();
            // The OAuth middleware protects and reads its tokens through this provider.
            app.SetDataProtectionProvider(new Stubs.DpapiDataProtectionProvider());
            app.UseOAuthBearerTokens(new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = new PathString("/token"),
                Provider = new App_Start.ApplicationOAuthProvider(),
                AccessTokenExpireTimeSpan = TimeSpan.FromSeconds(600),
                AllowInsecureHttp = false
            });
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // With no XML media types left, JSON is the only formatter that content negotiation
            // can pick.
            config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            config.Formatters.JsonFormatter.SerializerSettings.Formatting = Formatting.Indented;
            config.MessageHandlers.Add(new Security.HttpsHandler());
            // Every action requires a valid bearer token unless it opts out.
            config.Filters.Add(new AuthorizeAttribute());
            config.MapHttpAttributeRoutes();
            config.Filters.Add(new GlobalExceptionAttribute());
            // Registers the VHDX and VHD disk formats with DiscUtils so that later disk-opening
            // calls can recognise them.
            SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhdx.Disk).Assembly);
            SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
        
            // Added last so the logging and OAuth middleware run before Web API.
            app.UseWebApi(config);

        }
    }
}
