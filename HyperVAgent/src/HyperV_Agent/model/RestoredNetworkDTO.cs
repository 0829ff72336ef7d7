/*
 * Pairs one NetworkDTO with one NetworkInterfaceCardDTO; either may be null.
 */
namespace HyperV_Agent.model
{
    public class RestoredNetworkDTO
    {
        public NetworkDTO Network { get; set; }
        public NetworkInterfaceCardDTO NetworkInterfaceCard { get; set; }
    }
}
