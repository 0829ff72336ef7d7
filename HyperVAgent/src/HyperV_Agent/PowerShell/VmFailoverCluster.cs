/*
 * Lists VMs together with the cluster node that hosts each one, and works out the current cluster.
 * It uses VmFacade for Hyper-V and failover cluster queries, and falls back to ScvmFacade when no
 * Hyper-V host name is found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HyperV_Agent.model;
using HyperV_Agent.PowerShell.HyperV;
using HyperVAgent.model;
using HyperVAgent.PowerShell.HyperV;
using HyperVAgent.PowerShell.HyperV.VmClasses;

namespace HyperV_Agent.PowerShell
{
    public class VmFailoverCluster
    {

        readonly VmFacade _vmFacade = new VmFacade();
        private readonly ScvmFacade _scvmFacade = new ScvmFacade();
        public async Task<IEnumerable<VmInformationDTO>> GetVmsListAsync()
        {
            var clusterNodes = await _vmFacade.GetClusterNodesAsync();
            // With cluster nodes present, VMs are gathered across all nodes; otherwise only the
            // local list is fetched, and only the chosen call is started.
            var vmList = clusterNodes.Any()? _vmFacade.GetVmsListInNodesAsync(): _vmFacade.GetVmsListAsync();

            // Select is lazy, so the DTOs and node lookups are built each time the result is
            // enumerated. Names are compared ignoring case, and with no matching node, as always
            // happens when clusterNodes is empty, computerInstanceId stays null.
            var result = (await vmList).Select(c => new VmInformationDTO()
            {
                id = c.Id,
                name = c.Name,
                computerName = c.ComputerName,
                computerInstanceId = clusterNodes.FirstOrDefault(n => string.Compare(n.Name, c.ComputerName,System.StringComparison.InvariantCultureIgnoreCase)==0)?.Id
            });
            return result;
        }

        public async Task<ClusterDto> GetCurrentClusterAsync()
        {
            var currentHv = await _vmFacade.GetHyperVHostNameAsync();
            // When no Hyper-V host name comes back, the cluster comes from ScvmFacade instead,
            // with its computerName used as the cluster name.
            if (string.IsNullOrEmpty(currentHv))
            {
                var currentScvmmCluster = await _scvmFacade.GetCurrentCluster();
                return new ClusterDto()
                {
                    id = currentScvmmCluster.id,
                    name = currentScvmmCluster.computerName
                };
            }

            var clusterDto = new ClusterDto();
            var hypervisors = await _vmFacade.GetHypervisorsInClusterAsync();


            // An empty ClusterDto is returned when there are no hypervisors, when none matches the
            // current host by case-insensitive name, or when the lookup throws.
            if (!hypervisors.Any())
            {
                return clusterDto;
            }

            try
            {
                var cluster = hypervisors.FirstOrDefault(h => string.Compare(currentHv, h?.Name,
                                                                  System.StringComparison.InvariantCultureIgnoreCase) ==
                                                              0);
                if (cluster == null)
                {
                    return clusterDto;
                }

                clusterDto.id = cluster.ClusterId;
                clusterDto.name = cluster.ClusterName;
            }
            catch
            {
                return clusterDto;
            }

            return clusterDto;
        }

    }
}
