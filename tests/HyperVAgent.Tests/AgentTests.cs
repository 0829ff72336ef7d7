/*
 * Exercises the running agent over real HTTP: a token is issued only for the right password, a
 * property value keeps its '=' characters, plain HTTP is refused, the request log carries the task
 * GUID and hides the Authorization header, and exceptions thrown by actions turn into 500
 * responses. ThrowingController supplies the failing routes these tests call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using HyperVAgent.Exceptions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HyperVAgent.Tests
{
    [Collection("agent")]
    public class AgentTests
    {
        private readonly AgentFixture _agent;

        public AgentTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public async Task Token_IsIssuedForTheRightPasswordOnly()
        {
            var accepted = await _agent.RequestToken(AgentFixture.Password);
            Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
            var token = JObject.Parse(await accepted.Content.ReadAsStringAsync());
            Assert.Equal("bearer", (string)token["token_type"]);
            Assert.False(string.IsNullOrEmpty((string)token["access_token"]));

            var refused = await _agent.RequestToken("wrong-password");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("invalid_client", (string)JObject.Parse(await refused.Content.ReadAsStringAsync())["error"]);
        }

        [Fact]
        public void Properties_KeepAValueWithEqualsSigns()
        {
            // AppProperties is reached by reflection through its full type name and static Get
            // method. SmbPass ends in "==", so the test fails if the value is cut at the first '='
            // after the key.
            var get = typeof(OwinService).Assembly.GetType("HyperV_Agent.AppProperties").GetMethod("Get");
            Assert.Equal(AgentFixture.SmbPass, get.Invoke(null, new object[] { "smb_pass" }));
        }

        [Fact]
        public async Task PlainHttp_IsRefusedByHttpsHandler()
        {
            // No token is sent. The expected 400 with the message "HTTPS is required." shows that
            // the HTTP port turns the request away before the throwing action runs.
            var response = await _agent.Client.GetAsync(AgentFixture.HttpUrl + "/test/app-error");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("HTTPS is required.", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["Message"]);
        }

        [Fact]
        public async Task RequestLog_PrefixesTheTaskGuidAndMasksAuthorization()
        {
            var taskGuid = Guid.NewGuid().ToString();
            var token = await _agent.Token();
            // /test/missing matches no route. The request only has to pass through the logging.
            var request = new HttpRequestMessage(HttpMethod.Get, AgentFixture.HttpsUrl + "/test/missing");
            request.Headers.Add("nodeTaskGuid", taskGuid);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            await _agent.Client.SendAsync(request);

            string log;
            // The file is opened with ReadWrite and Delete sharing, so the read does not fail
            // while the running agent still has the log open.
            using (var stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HyperV-Agent.log"),
                       FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                log = reader.ReadToEnd();
            Assert.Contains($"[{taskGuid}] Request : [https][GET]", log);
            Assert.Contains($"[{taskGuid}] Response: [https][GET]", log);
            Assert.Contains($"[{taskGuid}] Authorization : ***", log);
            // The raw bearer token must appear nowhere in the log. Only the masked "***" line is
            // allowed.
            Assert.DoesNotContain(token, log);
        }

        [Fact]
        public async Task GlobalExceptionAttribute_TurnsOnlyAppExceptionsIntoTheirMessage()
        {
            var token = await _agent.Token();

            var appError = await Get("/test/app-error", token);
            Assert.Equal(HttpStatusCode.InternalServerError, appError.StatusCode);
            // The message of an AppException is appended to the reason phrase after "Internal
            // Server Error. ". Any other exception keeps the plain phrase, and its message shows
            // up only in the body.
            Assert.Equal("Internal Server Error. The disk is gone", appError.ReasonPhrase);

            var otherError = await Get("/test/other-error", token);
            Assert.Equal(HttpStatusCode.InternalServerError, otherError.StatusCode);
            Assert.Equal("Internal Server Error", otherError.ReasonPhrase);
            Assert.Contains("Something else broke", await otherError.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Sends an authenticated GET to the HTTPS port.
        /// </summary>
        private Task<HttpResponseMessage> Get(string path, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, AgentFixture.HttpsUrl + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return _agent.Client.SendAsync(request);
        }
    }

    /// <summary>
    /// Actions that throw, found by the agent's attribute routing in the test process.
    /// </summary>
    public class ThrowingController : ApiController
    {
        [HttpGet, Route("test/app-error")]
        public string AppError() => throw new AppException("The disk is gone");

        [HttpGet, Route("test/other-error")]
        public string OtherError() => throw new InvalidOperationException("Something else broke");
    }
}
