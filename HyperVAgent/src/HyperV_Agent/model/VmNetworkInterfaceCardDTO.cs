/*
 * Links a network card to its virtual machine and network purely by UUID strings, alongside the
 * card's name.
 */
namespace HyperV_Agent.model
{
    public class VmNetworkInterfaceCardDTO
    {
        public string NicUuid { get; set; }

        public string NicName { get; set; }

        public string VirtualMachineUuid { get; set; }

        public string NetworkUuid { get; set; }
    }
}
