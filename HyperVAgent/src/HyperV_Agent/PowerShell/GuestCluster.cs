/*
 * Static pass-through from VM-group (guest cluster) snapshot requests to VmFacade.
 */
using System.Collections.Generic;
using System.Linq;
using HyperVAgent.model;
using HyperVAgent.PowerShell.HyperV;
using HyperVAgent.PowerShell.HyperV.VmClasses;

namespace HyperV_Agent.PowerShell
{
    public static class GuestCluster
    {
        public static List<VmGroup> GetGroupNames(string vmName)
        {
            return VmFacade.GetVmGroups(vmName);
        }

        /// <summary>
        /// The request parameters are not passed on; only the VM name reaches VmFacade.
        /// </summary>
        public static JobMethodResult CreateSnapshot(string vmName, CreateSnapshotRequestParams parameters)
        {
            return VmFacade.CreateGroupSnapshot(vmName);
        }

        public static JobMethodResult RemoveSnapshot(string snapshotId)
        {
            return VmFacade.RemoveGroupSnapshots(snapshotId);
        }

        public static JobMethodResult TryToDeleteGroupSnapshot(string vmName)
        {
            // A VM in no group returns returnValue 0 with no removal attempted; otherwise the name
            // goes to RemoveGroupSnapshots, whose script matches collections by collection id or
            // by the machine's identifier.
            if (!GetGroupNames(vmName).Any()) return new JobMethodResult() {returnValue = 0};
            return VmFacade.RemoveGroupSnapshots(vmName);
        }
    }
}
