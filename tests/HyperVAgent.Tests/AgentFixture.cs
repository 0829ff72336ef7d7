/*
 * Provides one running agent that every test class in the "agent" collection shares. The
 * constructor writes the properties file and starts OwinService. Tests get bearer tokens through
 * the client credentials flow at /token, and Dispose stops the service. The client accepts any
 * server certificate, so the self-signed certificate on the HTTPS port passes validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using HyperV_Installer_Setup_Project;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HyperVAgent.Tests
{
    /// <summary>
    /// Starts the agent as Program does, through OwinService, with a hypervagent.properties beside
    /// the tests holding the BCrypt hash of <see cref="Password"/>. Port 50882's certificate comes
    /// from stubs/make-cert.sh, which the test command runs first.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public const string Password = "agent-test-password";
        public const string SmbPass = "c2VjcmV0IQ==";
        public const string HttpsUrl = "https://127.0.0.1:50882";
        public const string HttpUrl = "http://127.0.0.1:50881";

        private readonly OwinService _service = new OwinService();

        public HttpClient Client { get; } = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true
        });

        public AgentFixture()
        {
            // The file is written before Start, so the agent starts with these settings.
            // TransportMethod=BOTH fits the tests, which call both HttpUrl and HttpsUrl.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hypervagent.properties"),
                "TransportMethod=BOTH\r\nPassword=" + Hashing.HashPassword(Password) + "\r\nsmb_pass=" + SmbPass + "\r\n");
            _service.Start();
        }

        public Task<HttpResponseMessage> RequestToken(string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, HttpsUrl + "/token")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "client_credentials" })
            };
            // The password goes in as the secret of the Basic credential, and the user name is
            // always "anyname".
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("anyname:" + password)));
            return Client.SendAsync(request);
        }

        public async Task<string> Token()
        {
            var response = await RequestToken(Password);
            // The status is not checked here. A refused request has no access_token, so the cast
            // gives null rather than throwing.
            return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
        }

        public void Dispose()
        {
            _service.Stop();
            Client.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates a single AgentFixture for all classes marked [Collection("agent")] and runs
    /// those classes one after another, so only one agent ever holds the ports.
    /// </summary>
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
