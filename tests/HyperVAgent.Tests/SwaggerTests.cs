/*
 * Checks the agent's Swagger setup over HTTPS. The document at swagger/docs/v1 must be indented
 * and must describe the /token endpoint, the Authorization API key and the controller actions; the
 * UI page must link to that document and name the key. The second test calls
 * FileTransferOperationFilter directly on hand-built operations to see which parameters, media
 * types and response formats it adds for each operationId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using HyperVAgent.App_Start;
using Newtonsoft.Json.Linq;
using Swashbuckle.Swagger;
using Xunit;

namespace HyperVAgent.Tests
{
    [Collection("agent")]
    public class SwaggerTests
    {
        private readonly AgentFixture _agent;

        public SwaggerTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public async Task Docs_DescribeTheTokenEndpointTheApiKeyAndTheActions()
        {
            var response = await _agent.Client.GetAsync(AgentFixture.HttpsUrl + "/swagger/docs/v1");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var json = await response.Content.ReadAsStringAsync();
            // A two-space indent before "info" shows that pretty printing is on, since compact
            // JSON has no newline there.
            Assert.Contains("\n  \"info\": {", json);

            var document = JObject.Parse(json);
            Assert.Equal("HyperVAgent", (string)document["info"]["title"]);
            // The docs handler never sets "formData", so these form parameters under the Auth tag
            // must come from the agent's own filters.
            var token = document["paths"]["/token"]["post"];
            Assert.Equal(new[] { "Auth" }, token["tags"].Values<string>());
            Assert.Equal(new[] { "grant_type", "username", "password" }, token["parameters"].Select(p => (string)p["name"]));
            Assert.All(token["parameters"], p => Assert.Equal("formData", (string)p["in"]));
            var apiKey = document["securityDefinitions"]["Token"];
            Assert.Equal("apiKey", (string)apiKey["type"]);
            Assert.Equal("Authorization", (string)apiKey["name"]);
            Assert.Equal("header", (string)apiKey["in"]);
            var action = document["paths"]["/test/app-error"]["get"];
            // The tag and operationId use the controller name without its Controller suffix, so
            // ThrowingController.AppError becomes Throwing_AppError.
            Assert.Equal("Throwing_AppError", (string)action["operationId"]);
            Assert.Equal(new[] { "Throwing" }, action["tags"].Values<string>());
            Assert.NotNull(action["responses"]["200"]);

            var page = await _agent.Client.GetAsync(AgentFixture.HttpsUrl + "/swagger/ui/index");
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            var html = await page.Content.ReadAsStringAsync();
            // The page links to the document by a relative path, from swagger/ui/index to
            // swagger/docs/v1.
            Assert.Contains("../docs/v1", html);
            Assert.Contains("<code>Authorization</code> (header)", html);
        }

        [Fact]
        public void FileTransferOperationFilter_AddsWhatEachOperationReadsByHand()
        {
            var filter = new FileTransferOperationFilter();
            Operation Apply(string operationId, List<Parameter> parameters)
            {
                var operation = new Operation
                {
                    operationId = operationId,
                    consumes = new List<string> { "application/json" },
                    produces = new List<string> { "application/json" },
                    parameters = parameters,
                    responses = new Dictionary<string, Response> { ["200"] = new Response { description = "OK" } }
                };
                // The filter gets no ApiDescription, so it has only the operationId to decide what
                // to add.
                filter.Apply(operation, new SchemaRegistry(), null);
                return operation;
            }
            string[] Names(Operation operation) => operation.parameters.Select(p => p.name).ToArray();

            // Null parameters stand for an action without parameters, which is how the docs
            // handler leaves them.
            var upload = Apply("UploadFullBackup", null);
            Assert.Equal(new[] { "multipart/form-data" }, upload.consumes);
            Assert.Equal(new[] { "fileToUpload", "diskPath", "nodeTaskGuid" }, Names(upload));
            Assert.Equal("file", upload.parameters[0].type);

            Assert.Equal(new[] { "vmName", "diskName", "nodeTaskGuid" }, Names(Apply("DeleteRct", null)));

            var changes = Apply("DownloadChangelist", new List<Parameter> { new Parameter { name = "id", @in = "query" } });
            Assert.Equal(new[] { "application/octet-stream" }, changes.produces);
            Assert.Equal("binary", changes.responses["200"].schema.format);
            // Parameters that already exist come first, and the added ones follow in a fixed
            // order.
            Assert.Equal(new[] { "id", "ResilientChangeTrackingID", "ByteOffset", "ByteLength", "VmName", "nodeTaskGuid" }, Names(changes));

            // An operation the filter does not know keeps its null parameters.
            Assert.Null(Apply("Other_Action", null).parameters);
        }
    }
}
