/*
 * Describes one network card with string identifiers, a Present flag, and NameAndGuidDTO
 * references to its virtual machine and network.
 */
namespace HyperV_Agent.model
{
    /// <summary>
    /// Represents the network interface card DTO
    /// </summary>
    public class NetworkInterfaceCardDTO
    {
        public string Guid { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public bool Present { get; set; }
        public NameAndGuidDTO VirtualMachine { get; set; }
        public NameAndGuidDTO Network { get; set; }
    }
}
