/*
 * Adds a hand-built POST "/token" entry to the Swagger document, because the OWIN OAuth middleware
 * serves that endpoint and no Web API controller describes it. The entry is tagged "Auth" and
 * takes form-encoded grant_type (required), username and password.
 */
using System.Collections.Generic;


using Swashbuckle.Application;
using Swashbuckle.Swagger;

namespace HyperVAgent.App_Start
{
    public class AuthTokenOperation : IDocumentFilter
    {
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, System.Web.Http.Description.IApiExplorer apiExplorer)
        {
            // paths.Add throws if the document already holds a "/token" path.
            swaggerDoc.paths.Add("/token", new PathItem
            {
                post = new Operation
                {
                    tags = new List<string> { "Auth" },                    
                    consumes = new List<string>() { "application/x-www-form-urlencoded" },
                    parameters = new List<Parameter>
                    {
                        new Parameter {type = "string", name = "grant_type", required = true, @in = "formData"},
                        new Parameter {type = "string", name = "username", required = false, @in = "formData"},
                        new Parameter {type = "string", name = "password", required = false, @in = "formData"}
                    }
                }
            });
        }
    }
}
