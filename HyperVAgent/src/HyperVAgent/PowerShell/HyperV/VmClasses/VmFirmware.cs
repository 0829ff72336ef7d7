namespace HyperVAgent.PowerShell.HyperV.VmClasses
{
    /// <summary>
    /// Secure-boot settings of a machine's firmware: "On" or "Off", and the template name.
    /// </summary>
    public class VmFirmware
    {
        public string SecureBoot { get; set; }
        public string SecureBootTemplate { get; set; }
    }
}
