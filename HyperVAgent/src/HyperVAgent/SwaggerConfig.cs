/*
 * Enables Swagger generation and the Swagger UI for one "v1" API version, pretty-printed, with
 * enums shown as strings. It applies the file-transfer operation filter and the /token document
 * filter. An "Authorization" header API key lets the UI send the bearer token.
 */
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Swashbuckle.Application;


namespace HyperVAgent
{
    public class SwaggerConfig
	{
	    public static void Register(HttpConfiguration config)
	    {
		    var thisAssembly = typeof(SwaggerConfig).Assembly;


		    config
			    .EnableSwagger(
				    c =>
				    {
					    c.SingleApiVersion("v1", "HyperVAgent");
					    c.PrettyPrint();
					    // false turns off camel casing, so enum names such as
					    // APPLICATION_CONSISTENT appear as declared.
					    c.DescribeAllEnumsAsStrings(false);
					    c.OperationFilter<App_Start.FileTransferOperationFilter>();
					    c.ApiKey("Token")
						    .Description("Token authentication")
						    .Name("Authorization")
						    .In("header");
					    c.DocumentFilter<App_Start.AuthTokenOperation>();
                    })
			    .EnableSwaggerUi(c =>
			    {
				    c.EnableApiKeySupport("Authorization", "header");
			    });
	    }
	}
}
