// Stand-in for the installer host (InstallUtil, or the Windows Installer running the custom
// action). Mono's installutil calls the On* methods with Context null, and Mono's Installer.Install
// is empty, so this does InstallUtil's part: it loads the assembly named on the command line,
// gives each [RunInstaller(true)] Installer an InstallContext holding the /NAME=value parameters
// and assemblypath, and runs the steps that .NET's Installer base runs.
//   mono Stubs.exe <assembly> [/u] [/NAME=value ...]
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Stubs
{
    public static class InstallUtilHost
    {
        public static int Main(string[] args)
        {
            var assemblyArg = args.FirstOrDefault(a => !a.StartsWith("/") && !a.StartsWith("-"));
            if (assemblyArg == null)
            {
                Console.Error.WriteLine("usage: Stubs.exe <assembly> [/u] [/NAME=value ...]");
                return 2;
            }
            var uninstall = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase) ||
                                          a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase));
            var assemblyPath = Path.GetFullPath(assemblyArg);
            // .NET keys a parameter by its name without the leading '/' and keeps the value as it is;
            // Mono's InstallContext keeps the '/' and lower-cases the value, so the pairs are set
            // here.
            var parameters = args.Where(a => a.StartsWith("/") && a.Contains("="))
                .Select(a => a.Substring(1).Split(new[] { '=' }, 2))
                .Concat(new[] { new[] { "assemblypath", assemblyPath } })
                .ToList();

            var installerTypes = Assembly.LoadFrom(assemblyPath).GetTypes()
                .Where(t => typeof(Installer).IsAssignableFrom(t) &&
                            t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
            foreach (var type in installerTypes)
            {
                var installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext();
                foreach (var pair in parameters)
                    installer.Context.Parameters[pair[0]] = pair[1];
                var savedState = new Hashtable();
                if (uninstall)
                {
                    Console.WriteLine($"Uninstalling {type.FullName}");
                    Run(installer, "OnBeforeUninstall", savedState);
                    Run(installer, "OnAfterUninstall", savedState);
                    continue;
                }

                Console.WriteLine($"Installing {type.FullName}");
                try
                {
                    Run(installer, "OnBeforeInstall", savedState);
                    Run(installer, "OnAfterInstall", savedState);
                }
                catch (TargetInvocationException ex)
                {
                    Console.Error.WriteLine($"The install failed, rolling back: {ex.InnerException}");
                    Run(installer, "OnBeforeRollback", savedState);
                    Run(installer, "OnAfterRollback", savedState);
                    return 1;
                }
                Run(installer, "OnCommitting", savedState);
                Run(installer, "OnCommitted", savedState);
            }
            Console.WriteLine(uninstall ? "The uninstall completed." : "The install completed.");
            return 0;
        }

        private static void Run(Installer installer, string step, IDictionary savedState)
        {
            typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { savedState });
        }
    }
}
