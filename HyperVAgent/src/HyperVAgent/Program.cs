/*
 * Runs OwinService as a Windows service through Topshelf, with service start and stop mapped to
 * its Start and Stop. The service runs as LocalSystem, starts automatically, logs through NLog and
 * sends host exceptions to NLogger.
 */
using Topshelf;
using HyperVAgent.Logging;

namespace HyperVAgent
{
    public class Program
    {
        static void Main()
        {
            HostFactory.Run(x =>
            {
                x.Service<OwinService>(s =>
                {
                    s.ConstructUsing(name => new OwinService());
                    s.WhenStarted(service => service.Start());
                    s.WhenStopped(service => service.Stop());
                });
                x.RunAsLocalSystem();
                x.StartAutomatically();
                x.UseNLog();

                x.SetDescription("Web api exposing communication with Microsoft Hyper-V for backup purposes");
                x.SetDisplayName("Hyper-V Agent");
                // The service control manager identifies the service by this name, while the
                // display name is only shown to users.
                x.SetServiceName("HyperV-Agent");
                x.OnException(ex => NLogger.logger.Error(ex));
            });
        }

    }
}
