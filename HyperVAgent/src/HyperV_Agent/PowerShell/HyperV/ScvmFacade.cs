/*
 * Runs SCVMM PowerShell scripts through VmFacadeBase and maps their result objects into cluster
 * node and VM DTOs. Host names from the scripts are turned into IP addresses by a shared VmFacade
 * before they are stored in computerName or returned. Rows missing required properties are skipped
 * rather than failing the call. The single-object queries catch every exception and return an
 * empty or partly filled result. The VM list is handed to HyperVFacade.UpdateClusterIdAsync, and
 * its return value is what callers get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using HyperV_Agent.model;
using HyperVAgent.PowerShell.HyperV;
using HyperVAgent.PowerShell.HyperV.VmiUtils;
using NLog;

namespace HyperV_Agent.PowerShell.HyperV
{
    class ScvmFacade : VmFacadeBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One static VmFacade serves all instances of this class for host-name-to-IP resolution.
        /// </summary>
        private static readonly VmFacade _vmFacade = new VmFacade();

        public async Task<List<ClusterNodeDTO>> GetClusterNodesAsync()
        {
            Logger.Info("GetClusterNodes");
            var result = new List<ClusterNodeDTO>();
            var nodes = await VmInvokeAsync(PowerShellScript.ScvmClusterNodes());
            foreach (var node in nodes)
            {
                var id = node.GetPropertyValue("Id");
                var fullyQualifiedDomainName = node.GetPropertyValue("fullyQualifiedDomainName");
                var computerName = node.GetPropertyValue("computerName");

                // A node lacking any of the three properties is dropped silently; a kept id is
                // upper-cased, and computerName holds the resolved IP, not the raw name.
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(fullyQualifiedDomainName) ||
                    string.IsNullOrEmpty(computerName))
                    continue;
                result.Add(new ClusterNodeDTO()
                {
                    id = id.ToUpper(),
                    fullyQualifiedDomainName = fullyQualifiedDomainName,
                    computerName = _vmFacade.GetIpByHostname(computerName)
                });
            }

            Logger.Info($"Fetched {result?.Count} nodes.");
            // Listing the node names is wrapped so that a logging failure never affects the
            // returned list.
            try
            {
                Logger.Info(string.Join(" ", result.Select(f => f?.computerName ?? "").ToList()));
            }
            catch (Exception e)
            {
                Logger.Error("Cannot display fetched node names. " + e.Message);
            }

            return result;
        }

        public async Task<ClusterNodeDTO> GetCurrentCluster()
        {
            var result = new ClusterNodeDTO();
            try
            {
                // Only the first returned object is used; any exception, including one from name
                // resolution, leaves whatever fields were already set, so id and
                // fullyQualifiedDomainName may be present while computerName is null.
                var invokeResult = (await VmInvokeAsync(PowerShellScript.ScvmmGetCluster()))?.FirstOrDefault();
                var name = invokeResult.GetPropertyValue("Name");
                result.id = invokeResult.GetPropertyValue("ID");
                result.fullyQualifiedDomainName = name;
                result.computerName = _vmFacade.GetIpByHostname(name);
            }
            catch (Exception e)
            {
                Logger.Warn("Cannot invoke scvmm current cluster. " + e.Message);
            }

            return result;
        }

        public async Task<List<HyperVAgent.model.VirtualMachineDTO>> GetVmListAsync()
        {
            Logger.Info("GetVmScvmmList");

            var result = new List<HyperVAgent.model.VirtualMachineDTO>();
            // Cluster fields start null and are filled in by UpdateClusterIdAsync.
            var nodes = await VmInvokeAsync(PowerShellScript.GetVmScvmmList());
            foreach (var node in nodes)
            {
                // The script's ID goes upper-cased into name and its Name into elementName; rows
                // missing either are skipped.
                var id = node.GetPropertyValue("ID");
                var elementName = node.GetPropertyValue("Name");

                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(elementName))
                    continue;

                result.Add(new HyperVAgent.model.VirtualMachineDTO()
                {
                    name = id.ToUpper(),
                    elementName = elementName,
                    clusterId = null,
                    clusterName = null,
            });
            }
            
            Logger.Info($"Fetched {result?.Count} vms.");
            return await HyperVAgent.Models.HyperVFacade.UpdateClusterIdAsync(result);
        }

        public async Task<string> GetNodeByVmId(string vmId)
        {
            string result = string.Empty;
            try
            {
                // This returns the IP of the VM's host, or an empty string when the host name is
                // empty or any step throws.
                var invokeResult = (await VmInvokeAsync(PowerShellScript.ScvmmGetNodeByVmId(vmId)))?.FirstOrDefault();
                result = invokeResult.GetPropertyValue("HostName");
                return string.IsNullOrEmpty(result) ? string.Empty : _vmFacade.GetIpByHostname(result);
            }
            catch (Exception e)
            {
                Logger.Warn("Cannot invoke failover GetNodeByVmId. " + e.Message);
            }

            return string.Empty;
        }
    }
}
