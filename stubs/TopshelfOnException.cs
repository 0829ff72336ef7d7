// Stand-in for HostConfigurator.OnException, which Topshelf 3.1.4 (the only version served) lacks:
// the process's unhandled exceptions are handed to the callback.
using System;
using Topshelf.HostConfigurators;

namespace Topshelf
{
    public static class HostConfiguratorExceptionExtensions
    {
        public static HostConfigurator OnException(this HostConfigurator configurator, Action<Exception> callback)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => callback(e.ExceptionObject as Exception);
            return configurator;
        }
    }
}
