/*
 * Web API message handler that answers any non-HTTPS request with 400 "HTTPS is required." and
 * forwards HTTPS requests to the next handler. Startup adds it to every Web API route.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HyperVAgent.Security
{
    public class HttpsHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The scheme comparison ignores case.
            if (!request.RequestUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.BadRequest, "HTTPS is required."));
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
