/*
 * Lists failover cluster nodes and VMs, and finds which node hosts a VM, turning PowerShell
 * results into DTOs. Node listing and host-name-to-address lookups go through one shared static
 * VmFacade. The VM list comes from the GetVmFailoverList script, run through the inherited
 * VmInvokeAsync, and is then passed to HyperVFacade.UpdateClusterIdAsync. Rows missing an id or a
 * name are dropped at each stage rather than failing the whole call.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using HyperV_Agent.model;
using HyperVAgent.model;
using HyperVAgent.Models;
using HyperVAgent.PowerShell.HyperV.VmiUtils;
using HyperVAgent.PowerShell.HyperV;

namespace HyperV_Agent.PowerShell.HyperV
{
    class FailoverFacade : VmFacadeBase
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every instance of this class; used for the node list and for every
        /// host-name-to-address lookup.
        /// </summary>
        static readonly VmFacade _vmFacade = new VmFacade();

        public async Task<List<ClusterNodeDTO>> GetClusterNodesAsync()
        {
            Logger.Info("GetClusterNodes");
            List<ClusterNodeDTO> result = new List<ClusterNodeDTO>();
            var nodes = await _vmFacade.GetClusterNodesAsync();
            foreach (var node in nodes)
            {
                // Nodes missing an id or a name are skipped, not reported as errors.
                if (string.IsNullOrEmpty(node.Id) || string.IsNullOrEmpty(node.Name))
                    continue;
                // computerName receives the address resolved from the node name, while
                // fullyQualifiedDomainName keeps the name itself.
                result.Add(new ClusterNodeDTO()
                {
                    id = node.Id.ToUpper(),
                    fullyQualifiedDomainName = node.Name,
                    computerName = _vmFacade.GetIpByHostname(node.Name),
                });
            }
            Logger.Info($"Fetched {result?.Count} nodes.");
            // The address list is logged inside its own try, so a logging failure never stops the
            // nodes from being returned.
            try
            {
                Logger.Info(String.Join(" ", result.Select(f=>f?.computerName??"").ToList()));
            }
            catch(Exception e)
            {
                Logger.Error("Cannot display fetched node names. " + e.Message);
            }

            return result;
        }

        public async Task<List<VirtualMachineDTO>> GetVmListAsync()
        {
            Logger.Info("GetVmFailoverList");
            List<VirtualMachineDTO> result = new List<VirtualMachineDTO>();
            var nodes = await VmInvokeAsync(PowerShellScript.GetVmFailoverList(), null);
            foreach (PSObject node in nodes)
            {
                // Values are read by property name from the untyped PSObject; ID becomes the
                // upper-cased DTO name and Name becomes elementName.
                var id = ClassMapper.GetPropertyValue(node, "ID");
                var elementName = ClassMapper.GetPropertyValue(node, "Name");
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(elementName))
                    continue;
                // Cluster fields start as null; the caller receives the list returned by
                // UpdateClusterIdAsync, not this one.
                result.Add(new VirtualMachineDTO()
                {
                    name = id.ToUpper(),
                    elementName = elementName,
                    clusterId = null,
                    clusterName = null
                });
            }
            Logger.Info($"Fetched {result?.Count} vms.");
            return await HyperVFacade.UpdateClusterIdAsync(result);
        }

        public async Task<string> GetNodeByVmId(string vmId)
        {
            try
            {
                // Only the first row is used, and because the script matches with -like, wildcard
                // characters in vmId can match several VMs.
                var invokeResult =
                    (await VmInvokeAsync(PowerShellScript.FailoverGetNodeByVmId(vmId), null))?.FirstOrDefault();
                var result = ClassMapper.GetPropertyValue(invokeResult, "ComputerName");
                // An empty host name gives an empty string; otherwise the host name is resolved to
                // an address.
                return string.IsNullOrEmpty(result) ? string.Empty : _vmFacade.GetIpByHostname(result);
            }
            catch (Exception e)
            {
                // Any failure is logged as a warning and returns an empty string, the same value
                // as when no host is found.
                Logger.Warn("Cannot invoke failover GetNodeByVmId. "+e.Message);
            }

            return string.Empty;
        }
    }
}
