/*
 * Custom install action run by the MSI. After install, it reads the transport choice and password,
 * imports the certificate, and sends netsh and agent commands to one piped cmd.exe. It also writes
 * the hashed settings file. Uninstall and rollback send the reverse commands through the same kind
 * of process. Every command batch must end with "exit" before stdout is read, so the read can
 * finish.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

namespace HyperV_Installer_Setup_Project
{
    [System.ComponentModel.RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        /// <summary>
        /// The directory of the "assemblypath" context parameter is taken as the install folder for
        /// the pfx, the properties file and the cmd working directory.
        /// </summary>
        private string GetInstallationPath => Path.GetDirectoryName(Context.Parameters["assemblypath"]);

        private string GetCliParamOrUiFieldValue(string cliParameter, string fieldUiName)
        {
            // A command-line value wins only when it is not blank. Otherwise the UI field is used,
            // or "" if it is absent. For example, TRANSPORT=both overrides any TRANSPORTMETHOD
            // value.
            return ParamIsSet(cliParameter) ? Context.Parameters[cliParameter] : (Context.Parameters[fieldUiName] ?? "");
        }

        private const int HttpsPort = 50882;
        private const int HttpPort = 50881;
        private const string HttpsFirewallRuleName = "Hyper-V Agent https";
        private const string HttpFirewallRuleName = "Hyper-V Agent http";
        /// <summary>
        /// The same thumbprint is used for the netsh SSL binding and for finding the certificate at
        /// removal, so it must match the bundled pfx.
        /// </summary>
        private const string CertThumbprint = "ff5a3a4af469f0b8f96cc0a9f321cb260d83d5bb";

        // MSI name-more variables - set up with them in Visual Studio
        private const string TransportUiField = "TRANSPORTMETHOD";
        private const string PasswordUiField = "PASSWORD";

        //Msiexec command line parameters names
        private const string TransportCliParam = "TRANSPORT";
        private const string PasswordCliParam = "PASS";

        public Installer1()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            // Commands written below run in order inside this single cmd session.
            Process cmd = CreateCmdProcess();

            //Retreving parameters
            string transportCliValue = GetCliParamOrUiFieldValue(TransportCliParam, TransportUiField);
            string passwordCliValue = GetCliParamOrUiFieldValue(PasswordCliParam, PasswordUiField);

            // The comparison ignores case. "both" turns on both transports. Any other value,
            // including "", turns on neither, but the properties file is still written.
            bool httpsNeeded = transportCliValue.ToLower().Equals("https") || transportCliValue.ToLower().Equals("both");
            bool httpNeeded = transportCliValue.ToLower().Equals("http") || transportCliValue.ToLower().Equals("both");
            string certNameInInstallationDirectory = GetInstallationPath + "\\HyperVAgent.pfx";

            if (httpsNeeded)
            {
                // Throws if the pfx is missing or the password does not match. That aborts the
                // action before any netsh command is sent.
                X509Certificate2 certificate = new X509Certificate2(certNameInInstallationDirectory, "<PFX_PASSWORD>");

                // The certificate goes into the LocalMachine personal store, where the sslcert
                // binding looks it up by thumbprint.
                AddCertificateToStore(certificate, StoreName.My);

                cmd.StandardInput.WriteLine($"netsh advfirewall firewall add rule name=\"{HttpsFirewallRuleName}\" protocol=TCP dir=in localport={HttpsPort} action=allow");
                // The doubled braces produce literal braces around the appid GUID.
                cmd.StandardInput.WriteLine($"netsh http add sslcert ipport=0.0.0.0:{HttpsPort} certhash={CertThumbprint} appid={{e5c30b3b-17b4-4349-99b6-80339fe1398b}}");
            }
            if (httpNeeded)
            {
                cmd.StandardInput.WriteLine($"netsh advfirewall firewall add rule name=\"{HttpFirewallRuleName}\" protocol=TCP dir=in localport={HttpPort} action=allow");
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                // The value is written in upper case, e.g. "both" becomes "BOTH".
                stringWriter.WriteLine("TransportMethod=" + transportCliValue.ToUpper());
                // Only the BCrypt hash is stored. An empty password is hashed too.
                stringWriter.WriteLine("Password=" + Hashing.HashPassword(passwordCliValue));
                // WriteAllText replaces any existing file.
                File.WriteAllText(GetInstallationPath + "\\hypervagent.properties", stringWriter.ToString());
            }

            // These commands run after the properties file already exists on disk.
            cmd.StandardInput.WriteLine("HyperV-Agent.exe install");
            cmd.StandardInput.WriteLine("HyperV-Agent.exe start");
            // Without "exit", cmd never ends and the ReadToEnd below would block forever.
            cmd.StandardInput.WriteLine("exit");

            // Records the context parameters, the saved state keys and values, and the cmd output.
            using (StreamWriter writer = new StreamWriter("C:\\install.txt"))
            {
                foreach (var parameter in Context.Parameters)
                {
                    writer.WriteLine(parameter.ToString());
                }
                foreach (var key in savedState.Keys)
                {
                    writer.WriteLine(key.ToString());
                }
                foreach (var value in savedState.Values)
                {
                    writer.WriteLine(value.ToString());
                }

                // Reading all output before WaitForExit keeps cmd from stalling on a full output
                // pipe.
                writer.WriteLine(cmd.StandardOutput.ReadToEnd());
            }
            cmd.WaitForExit();
            cmd.Dispose();
            base.OnAfterInstall(savedState);
        }

        /// <summary>
        /// Certificates are removed from both the personal and root stores before the netsh
        /// bindings and agent are torn down.
        /// </summary>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            RemoveCertificateFromStore("Hyper-V Agent", StoreName.My);
            RemoveCertificateFromStore("Hyper-V Agent", StoreName.Root);

            Process cmd = CreateCmdProcess();

            cmd.StandardInput.WriteLine("netsh http delete sslcert ipport = 0.0.0.0:" + HttpsPort);
            cmd.StandardInput.WriteLine($"netsh advfirewall firewall delete rule name=\"{HttpsFirewallRuleName}\"");
            cmd.StandardInput.WriteLine($"netsh advfirewall firewall delete rule name=\"{HttpFirewallRuleName}\"");
            cmd.StandardInput.WriteLine("HyperV-Agent.exe stop");
            cmd.StandardInput.WriteLine("HyperV-Agent.exe uninstall");
            cmd.StandardInput.WriteLine("exit");

            using (StreamWriter writer = new StreamWriter(
             "C:\\uninstall.txt"))
            {
                writer.WriteLine(cmd.StandardOutput.ReadToEnd());
            }
            cmd.WaitForExit();
            cmd.Dispose();

            base.OnBeforeUninstall(savedState);
        }

        /// <summary>
        /// Sends the same commands as uninstall but leaves certificates in place and discards the
        /// output.
        /// </summary>
        protected override void OnBeforeRollback(IDictionary savedState)
        {
            Process cmd = CreateCmdProcess();

            cmd.StandardInput.WriteLine("netsh http delete sslcert ipport = 0.0.0.0:" + HttpsPort);
            cmd.StandardInput.WriteLine($"netsh advfirewall firewall delete rule name=\"{HttpsFirewallRuleName}\"");
            cmd.StandardInput.WriteLine($"netsh advfirewall firewall delete rule name=\"{HttpFirewallRuleName}\"");
            cmd.StandardInput.WriteLine("HyperV-Agent.exe stop");
            cmd.StandardInput.WriteLine("HyperV-Agent.exe uninstall");
            cmd.StandardInput.WriteLine("exit");
            // Drains stdout so cmd can exit. The text is not kept.
            cmd.StandardOutput.ReadToEnd();
            cmd.WaitForExit();
            cmd.Dispose();

            base.OnBeforeRollback(savedState);
        }

        /// <summary>
        /// UseShellExecute must be false for stdin and stdout redirection. The returned process is
        /// already running, so the caller must send "exit", read stdout, wait and dispose.
        /// </summary>
        private Process CreateCmdProcess()
        {
            Process cmd = new Process();
            cmd.StartInfo = new ProcessStartInfo
            {
                WorkingDirectory = Path.GetDirectoryName(Context.Parameters["assemblypath"]),
                FileName = "cmd.exe",
                RedirectStandardInput = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            cmd.Start();
            return cmd;
        }

        private void AddCertificateToStore(X509Certificate2 certificate, StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        /// <summary>
        /// Searches by the fixed thumbprint, including invalid certificates since validOnly is
        /// false. Only the first match is removed, and only if its friendly name matches. Otherwise
        /// the store is left unchanged.
        /// </summary>
        private void RemoveCertificateFromStore(string friendlyCertName, StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);

            X509Certificate2Collection collection = store.Certificates.Find(
            X509FindType.FindByThumbprint, CertThumbprint, false);

            if (collection.Count > 0 && collection[0].FriendlyName.Equals(friendlyCertName))
            {
                store.Remove(collection[0]);
            }

            store.Close();
        }

        private bool ParamIsSet(string paramName)
        {
            // A null parameter name is looked up as the "" key.
            string value = Context?.Parameters[paramName ?? ""];
            // Returns true only for text that is non-null and not whitespace. IsNullOrWhiteSpace
            // already covers the empty case.
            return !(string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value));
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the component container only on explicit disposal, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
