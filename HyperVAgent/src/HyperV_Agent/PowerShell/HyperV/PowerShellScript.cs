/*
 * Builds the text of PowerShell commands, plus one ping invocation, for Hyper-V VM management,
 * failover cluster and SCVMM inventory, WMI group snapshots and NET USE share mounting. The
 * methods only return strings and run nothing. Caller values are placed inside single-quoted
 * PowerShell literals after passing through Escape. Callers read results by the property names
 * chosen in each select, so renaming a column changes what they find.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using HyperV_Agent.Utilities;
using HyperVAgent.PowerShell.HyperV.VmClasses;

namespace HyperV_Agent.PowerShell.HyperV
{
    static class PowerShellScript
    {
        const string NetUse = "NET USE";

        /// <summary>
        /// PowerShell also closes single-quoted strings at the typographic single quotes, so each
        /// of the four is doubled like the ASCII one: a'b becomes a''b. Null stays null and
        /// interpolates as an empty literal.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : Regex.Replace(value, "(['\u2018\u2019\u201A\u201B])", "$1$1");
        }

        /// <summary>
        /// The script keeps the given MAC if it is non-empty and no VM adapter on this host uses
        /// it, comparing in upper case; otherwise it draws random values until it finds a free one.
        /// Passing excludeCurrentMachineId leaves that VM's own adapters out of the list, so a VM
        /// can keep its current address.
        /// </summary>
        internal static string UniqueMacAddress(string currentMacAddress, string excludeCurrentMachineId = "")
        {
            var sb = new StringBuilder();
            sb.AppendLine($"$currentMac='{Escape(currentMacAddress)}';");
            sb.Append(
                "$macList = (Get-VMNetworkAdapter -VMName * ");
            if(excludeCurrentMachineId.IsNotEmpty()) sb.Append($"| Where-Object {{ $_.VMId -ne '{Escape(excludeCurrentMachineId)}'}} ");
            sb.AppendLine("|select -ExpandProperty MacAddress).ToUpper();");
            sb.AppendLine("while($currentMac -eq '' -or $macList.Contains($currentMac.ToUpper())){");
            // Six two-digit hex groups are joined with no separators, giving a 12-digit value such
            // as 0A1B2C3D4E5A.
            sb.AppendLine(
                "$currentMac=(0..5 | ForEach-Object { '{0:X}{1:X}' -f (Get-Random -Minimum 0 -Maximum 15),(Get-Random -Minimum 0 -Maximum 15)}) -join '';");
            sb.AppendLine("}");
            sb.AppendLine("Write-Output $currentMac;");

            return sb.ToString();
        }

        internal static string RemoveVmById(string vmId)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Get-VM -Id '{Escape(vmId)}'| Remove-VM -force");
            return sb.ToString();
        }

        internal static string GetVmHardDisksById(string vmId)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Get-VM -Id '{Escape(vmId)}'| Get-VMHardDiskDrive");
            return sb.ToString();
        }

        internal static string RenameVmById(string vmId,string newVmName)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Get-VM -Id '{Escape(vmId)}'| Set-VM -NewVMName '{Escape(newVmName)}'");
            return sb.ToString();
        }

        /// <summary>
        /// The disk paths are read from the VM itself, so this must run before RemoveVmById; the
        /// files are deleted with -Force.
        /// </summary>
        internal static string RemoveHardDisksByVmId(string vmId)
        {
            var sb = new StringBuilder();
            sb.AppendLine(
                $"Get-VM -Id '{Escape(vmId)}'| select -ExpandProperty HardDrives|select -ExpandProperty Path| Remove-Item -Force");
            return sb.ToString();
        }

        internal static string GetClusterNodes()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Get-ClusterNode|Select Name,Id");
            return sb.ToString();
        }

        internal static string GetVmList()
        {
            return "Get-VM | select name, VMId";
        }

        internal static string GetVmsWithClusterName()
        {
            var sb = new StringBuilder();
            // Get-Vm -ComputerName (Get-ClusterNode) queries every cluster node, so VMs on other
            // nodes are included with their node as ComputerName.
            sb.AppendLine(
                $"Get-Vm -ComputerName (Get-ClusterNode)|Select Name,ComputerName,id");
            return sb.ToString();
        }


        internal static string GetVmsInCluster()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Get-Vm -ComputerName (Get-ClusterNode)|Select id");
            return sb.ToString();
        }

        internal static string GetClusters()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Get-Cluster|select id, name");
            return sb.ToString();
        }

        internal static string GetVmNode(string vmId)
        {
            var sb = new StringBuilder();
            // Gathers VMs from all nodes and then filters by exact id; an unknown id yields no
            // rows.
            sb.AppendLine($"Get-Vm -ComputerName (Get-ClusterNode) | Select Name,ComputerName,id |  Where-Object {{$_.id -eq '{Escape(vmId)}'}}");
            return sb.ToString();
        }

        internal static string GetHyperVHostName()
        {
            return "Get-VMHost|select Name";
        }


        /// <summary>
        /// Returns null, not a script, when firmware or SecureBoot is null. Any SecureBoot text
        /// other than On, in any case, turns secure boot off; for example, on with template X gives
        /// Set-VMFirmware -VMName 'vm' -EnableSecureBoot On -SecureBootTemplate 'X'.
        /// </summary>
        internal static string SetFirmware(string vmName, VmFirmware firmware)
        {
            if(firmware?.SecureBoot == null) return null;
            var sb = new StringBuilder();
            sb.Append($"Set-VMFirmware -VMName '{Escape(vmName)}' ");
            sb.Append(firmware.SecureBoot.Equals("On", StringComparison.InvariantCultureIgnoreCase)
                ? "-EnableSecureBoot On "
                : "-EnableSecureBoot Off ");
            if (!string.IsNullOrEmpty(firmware.SecureBootTemplate))
            {
                sb.Append($"-SecureBootTemplate '{Escape(firmware.SecureBootTemplate)}'");
            }

            return sb.ToString();
        }

        /// <summary>
        /// The last two columns are script blocks, so the output properties are named by their
        /// text: ($_.cluster).Id and ($_.cluster).Name.
        /// </summary>
        internal static string GetHypervisorsInCluster()
        {
            return "Get-ClusterNode|select id,name,{($_.cluster).Id}, {($_.cluster).Name}";
        }

        /// <summary>
        /// NET USE * maps the share to the next free drive letter Windows chooses; the user switch
        /// is quoted whole so it stays one argument.
        /// </summary>
        internal static string MountSambaShare(string remotePath, string userName, string password)
        {
            return $"NET USE * '{Escape(remotePath)}' '/user:{Escape(userName)}' '{Escape(password)}'";
        }



        /// <summary>
        /// /y answers any confirmation with yes, so the command does not wait for input.
        /// </summary>
        internal static string UnMountSambaShare(string drive)
        {
            return $"NET USE '{Escape(drive)}' /delete /y";
        }

        internal static string GetShares()
        {
            return NetUse;
        }

        internal static string GetVmGroups(string vmId)
        {
            return $"get-vm -Id '{Escape(vmId)}'|select groups";
        }

        /// <summary>
        /// Selects each virtual system collection whose CollectionID matches one of the VM's group
        /// InstanceIds and passes them, with null settings, to the collection snapshot service's
        /// CreateSnapshot.
        /// </summary>
        internal static string CreateGroupSnapshot(string vmId)
        {
            var sb = new StringBuilder();
            sb.AppendLine("$collSnapSvc = Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_CollectionSnapshotService");
            sb.Append(
                "$collSnapSvc.CreateSnapshot((Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_VirtualSystemCollection|Where-Object {$_.CollectionID -in ");
            sb.AppendLine($"(get-vm -Id '{Escape(vmId)}' |Select-Object -ExpandProperty Groups|ForEach-Object {{$_.InstanceId.ToString()}})}}), $null, 32768)");
            return sb.ToString();
        }

        /// <summary>
        /// Destroys only the snapshot collections whose id is snapshotId, or that hold a snapshot of
        /// the machine whose id is passed instead.
        /// </summary>
        internal static string RemoveGroupSnapshots(string snapshotId)
        {
            var sb = new StringBuilder();
            sb.AppendLine("$collSnapSvc = Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_CollectionSnapshotService");
            sb.AppendLine($"$VmColl = Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_SnapshotCollection|Where-Object {{$_.CollectionID -eq '{Escape(snapshotId)}' -or ($_.GetRelated('Msvm_VirtualSystemSettingData')|Where-Object VirtualSystemIdentifier -eq '{Escape(snapshotId)}')}}");
            sb.AppendLine("$VmColl|ForEach-Object {$collSnapSvc.DestroySnapshot($_)}");
            return sb.ToString();
        }

        /// <summary>
        /// Unlike RemoveGroupSnapshots, this looks up Msvm_VirtualSystemCollection by exact
        /// CollectionID and passes the result in a single call; PowerShell variable names ignore
        /// case, so $vmColl is the $VmColl set above.
        /// </summary>
        internal static string RemoveGroupSnapshotByCollection(string collectionId)
        {
            var sb = new StringBuilder();
            sb.AppendLine("$collSnapSvc = Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_CollectionSnapshotService");
            sb.AppendLine($"$VmColl = Get-WmiObject -Namespace Root\\Virtualization\\v2 Msvm_VirtualSystemCollection|? \"CollectionID\" -eq '{Escape(collectionId)}'");
            sb.AppendLine("$collSnapSvc.DestroySnapshot($vmColl)");
            return sb.ToString();
        }

        /// <summary>
        /// Produces the same text as FailoverClusterNodes; likewise, ScvmmGetCluster matches
        /// FailoverGetCluster and GetVmScvmmList matches GetVmFailoverList.
        /// </summary>
        internal static string ScvmClusterNodes()
        {
            var sb = new StringBuilder();
            sb.AppendLine("(Get-SCVMHostCluster | Select-Object -ExpandProperty Nodes) | select ID, ComputerName, FullyQualifiedDomainName");
            return sb.ToString();
        }

        internal static string ScvmmGetCluster()
        {
            return "(Get-SCVMHostCluster|select-object -ExpandProperty nodes)|select-object -ExpandProperty HostCluster|select Id, Name";
        }

        internal static string GetIpByName(string name)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"[System.Net.Dns]::GetHostByName('{Escape(name)}')|select-object -ExpandProperty  AddressList|select IPAddressToString");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the IPv4 addresses of the named node's cluster network interfaces, skipping
        /// interfaces that have none.
        /// </summary>
        internal static string GetIpByNode(string name)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Get-ClusterNetworkInterface | Where-Object Ipv4Addresses -ne '' | Where-Object Node -eq '{Escape(name)}' | select-object -ExpandProperty Ipv4Addresses");
            return sb.ToString();
        }

        internal static string GetVmScvmmList()
        {
            return "Get-SCVirtualMachine|select ID,Name,HostId,HostName";
        }

        internal static string FailoverClusterNodes()
        {
            var sb = new StringBuilder();
            sb.AppendLine("(Get-SCVMHostCluster | Select-Object -ExpandProperty Nodes) | select ID, ComputerName, FullyQualifiedDomainName");
            return sb.ToString();
        }

        internal static string FailoverGetCluster()
        {
            return "(Get-SCVMHostCluster|select-object -ExpandProperty nodes)|select-object -ExpandProperty HostCluster|select Id, Name";
        }

        internal static string GetVmFailoverList()
        {
            return "Get-SCVirtualMachine|select ID,Name,HostId,HostName";
        }

        internal static string ScvmmGetNodeByVmId(string vmId)
        {
            // -like treats * and ? in the id as wildcards, because Escape only doubles quotes; the
            // same holds for FailoverGetNodeByVmId.
            return $"Get-SCVirtualMachine|Where-Object Id -like '{Escape(vmId)}' | select HostName";
        }

        internal static string FailoverGetNodeByVmId(string vmId)
        {
            return $"Get-VM -ComputerName (Get-ClusterNode)|where Id -like '{Escape(vmId)}' | select ComputerName";
        }

        /// <summary>
        /// The executable and its arguments come back separately and include no target host; ping's
        /// -w is in milliseconds, so the defaults give -4 -w 1 -n 1, one IPv4 echo with a 1 ms
        /// wait.
        /// </summary>
        internal static string[] GetPingCmd(int timeout=1, int count=1)
        {
            
            return new string[] {"ping.exe", $"-4 -w {timeout} -n {count}"};
        }
    }
}
