/*
 * Describes a network with string identifiers, a Present flag, a list of NameAndGuidDTO references
 * to cards, and NameAndGuidDTO references to its manager and hypervisor; the list starts null.
 */
using System.Collections.Generic;

namespace HyperV_Agent.model
{
    /// <summary>
    /// Represents the network dto
    /// </summary>
    public class NetworkDTO
    {
        public string Guid { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public bool Present { get; set; }
        public List<NameAndGuidDTO> NetworkInterfaceCards { get; set; }
        public NameAndGuidDTO HypervisorManager { get; set; }
        public NameAndGuidDTO Hypervisor { get; set; }
    }
}
