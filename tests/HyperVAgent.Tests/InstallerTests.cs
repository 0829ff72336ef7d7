/*
 * Runs the installer assembly in a separate mono process through Stubs.exe, inside a fresh
 * temporary work folder. Each test then checks what the run leaves behind: the properties file
 * with a BCrypt hash, the command text recorded in C:/install.txt and C:/uninstall.txt, changes to
 * the certificate stores, or the absence of files after a rollback. The constructor copies the
 * installer DLL and BCrypt into agent/ so that the host loads them from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using HyperV_Installer_Setup_Project;
using Xunit;

namespace HyperVAgent.Tests
{
    /// <summary>
    /// Runs Installer1 as the installer host stand-in (Stubs.exe) drives it, with the cmd.exe
    /// stand-in first on PATH, in a working folder that holds a folder named "C:".
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private readonly string _work = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
        private readonly string _installDir;

        public InstallerTests()
        {
            _installDir = Path.Combine(_work, "agent");
            Directory.CreateDirectory(_installDir);
            // The install.txt and uninstall.txt files that the tests read are found under this
            // folder.
            Directory.CreateDirectory(Path.Combine(_work, "C:"));
            foreach (var file in new[] { "HyperVInstallerSetupProject.dll", "BCrypt.Net-Next.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_installDir, file));
        }

        public void Dispose() => Directory.Delete(_work, true);

        private static string Repository()
        {
            var repository = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it finds stubs/cmd.exe, which marks the
            // repository root. TrimEnd('/') makes sure GetDirectoryName removes a whole level even
            // when the path ends in a slash. If no ancestor has the file, GetDirectoryName
            // eventually returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(repository, "stubs", "cmd.exe")))
                repository = Path.GetDirectoryName(repository.TrimEnd('/'));
            return repository;
        }

        private int RunHost(string arguments)
        {
            var repository = Repository();
            // The arguments are the installer assembly, given relative to the work folder,
            // followed by the test's switches unchanged.
            var startInfo = new ProcessStartInfo("mono",
                $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Stubs.exe")}\" agent/HyperVInstallerSetupProject.dll {arguments}")
            {
                WorkingDirectory = _work,
                UseShellExecute = false
            };
            // Putting stubs first on PATH makes the installer's cmd.exe calls run the stub
            // instead. ':' is the Unix PATH separator.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(repository, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void InstallAndUninstall_WriteTheSettingsAndSendTheCommands()
        {
            // /TRANSPORT takes precedence over /TRANSPORTMETHOD here: the file must say HTTP
            // rather than BOTH, and only the http firewall rule may be added.
            Assert.Equal(0, RunHost("/TRANSPORT=http /TRANSPORTMETHOD=both /PASS=Install-Pass1"));

            var properties = File.ReadAllLines(Path.Combine(_installDir, "hypervagent.properties"));
            Assert.Equal("TransportMethod=HTTP", properties[0]);
            var hash = properties[1].Substring("Password=".Length);
            // The hash must accept the exact password and reject one that differs only in letter
            // case.
            Assert.True(Hashing.ValidatePassword("Install-Pass1", hash));
            Assert.False(Hashing.ValidatePassword("install-pass1", hash));
            var install = File.ReadAllText(Path.Combine(_work, "C:", "install.txt"));
            Assert.Contains("netsh advfirewall firewall add rule name=\"Hyper-V Agent http\" protocol=TCP dir=in localport=50881", install);
            Assert.DoesNotContain("Hyper-V Agent https", install);
            Assert.Contains("HyperV-Agent.exe install\nHyperV-Agent.exe start\nexit", install);

            // /u uninstalls from the same work folder. It still removes the HTTPS certificate
            // binding, even though this install used http only.
            Assert.Equal(0, RunHost("/u"));
            var uninstall = File.ReadAllText(Path.Combine(_work, "C:", "uninstall.txt"));
            Assert.Contains("netsh http delete sslcert ipport = 0.0.0.0:50882", uninstall);
            Assert.Contains("HyperV-Agent.exe stop\nHyperV-Agent.exe uninstall\nexit", uninstall);
        }

        /// <summary>
        /// Removes every LocalMachine certificate in the store with this thumbprint and returns the
        /// removed ones, so a single call both cleans up and reports whether the certificate was
        /// there.
        /// </summary>
        private static X509Certificate2Collection RemoveFromStore(X509Certificate2 certificate, StoreName storeName)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
            store.RemoveRange(found);
            store.Close();
            return found;
        }

        [Fact]
        public void HttpsInstall_AddsTheCertificateToTheMyStoreOnly()
        {
            // HyperVAgent.pfx comes from stubs/make-cert.sh, which the test command runs first.
            var pfx = Path.Combine(Repository(), "HyperVAgent", "src", "bin", "Debug", "net48", "HyperVAgent.pfx");
            File.Copy(pfx, Path.Combine(_installDir, "HyperVAgent.pfx"));
            var certificate = new X509Certificate2(pfx, "<PFX_PASSWORD>");
            // Root is cleared first, so a copy left by an earlier run cannot make the later Root
            // check fail.
            RemoveFromStore(certificate, StoreName.Root);

            Assert.Equal(0, RunHost("/TRANSPORT=https /PASS=Install-Pass1"));

            // Exactly one copy must be in My and none in Root. Both calls also remove what they
            // find, which cleans up after the test.
            Assert.Single(RemoveFromStore(certificate, StoreName.My));
            Assert.Empty(RemoveFromStore(certificate, StoreName.Root));
            Assert.Contains("netsh http add sslcert ipport=0.0.0.0:50882", File.ReadAllText(Path.Combine(_work, "C:", "install.txt")));
        }

        [Fact]
        public void Install_TakesTheDialogFields_AndRollsBackWithoutTheCertificate()
        {
            // https from the dialog field needs HyperVAgent.pfx, which this install folder lacks.
            Assert.Equal(1, RunHost("/TRANSPORTMETHOD=https /PASSWORD=Install-Pass1"));

            Assert.False(File.Exists(Path.Combine(_installDir, "hypervagent.properties")));
            Assert.False(File.Exists(Path.Combine(_work, "C:", "install.txt")));
        }
    }
}
