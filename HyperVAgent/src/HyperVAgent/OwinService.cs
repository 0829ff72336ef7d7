/*
 * Hosts the OWIN app that Startup configures, listening on HTTPS port 50882 and HTTP port 50881
 * for any host name. It logs the assembly version once the host is up.
 */
using Microsoft.Owin.Hosting;
using System;
using HyperVAgent.Logging;

namespace HyperVAgent
{
    public class OwinService
    {
        private IDisposable _webApp = null;

        public void Start()
        {
            var options = new StartOptions();
            options.Urls.Add("https://*:50882/");
            options.Urls.Add("http://*:50881/");

            _webApp = WebApp.Start<Startup>(options);
            var version = GetType().Assembly.GetName().Version;

            NLogger.logger.Info($"Version: {version}");
        }

        public void Stop()
        {
            // _webApp is null until Start runs, so Stop must follow Start.
            _webApp.Dispose();
        }
    }
}
