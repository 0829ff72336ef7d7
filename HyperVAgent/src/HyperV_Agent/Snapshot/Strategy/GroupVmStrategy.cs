/*
 * Snapshot strategy for VMs that belong to a VM group; both create and remove are handed to
 * GuestCluster, which works on the group's snapshot collections.
 */
using HyperV_Agent.PowerShell;
using HyperVAgent.Logging;
using HyperVAgent.model;

namespace HyperV_Agent.Snapshot.Strategy
{
    public class GroupVmStrategy : AbstractSnapshot
    {
        

        public GroupVmStrategy(string vmName, CreateSnapshotRequestParams parameters):base(vmName, parameters)
        {
            NLogger.logger.Warn("[Info] Create group vms snapshot " +VmName+" "+ JsonHelper.ToJSON(Parameters));
        }
       

        public override JobMethodResult CreateSnapshot()
        {
            // GuestCluster drops Parameters, so only the VM name affects the group snapshot.
            return GuestCluster.CreateSnapshot(VmName, Parameters);
        }

        public override JobMethodResult RemoveSnapshot(string snapshotId)
        {
            return GuestCluster.RemoveSnapshot(snapshotId);
        }
    }

}
