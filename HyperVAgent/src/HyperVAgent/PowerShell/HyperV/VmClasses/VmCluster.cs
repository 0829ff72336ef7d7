/*
 * Holds three settable strings, each null until assigned and never validated.
 */
namespace HyperVAgent.PowerShell.HyperV.VmClasses
{
    public class VmCluster
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string ComputerName { get; set; }
    }
}
