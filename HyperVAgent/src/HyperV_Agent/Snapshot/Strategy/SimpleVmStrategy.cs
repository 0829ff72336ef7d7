/*
 * Holds the single-VM snapshot strategy, which delegates to HyperVFacade, and SnapshotFactory,
 * which picks this strategy or GroupVmStrategy depending on whether the VM has any group.
 */
using HyperV_Agent.PowerShell;
using HyperVAgent.Logging;
using HyperVAgent.model;
using HyperVAgent.Models;

namespace HyperV_Agent.Snapshot.Strategy
{
    public class SimpleVmStrategy : AbstractSnapshot
    {
        private readonly HyperVFacade _hyperVFacade = new HyperVFacade();

        public SimpleVmStrategy(string vmName, CreateSnapshotRequestParams parameters):base(vmName, parameters)
        {
            NLogger.logger.Warn("[Info] Create simple vm snapshot " + VmName+" "+ JsonHelper.ToJSON(Parameters));
        }
        
        

        public override JobMethodResult CreateSnapshot()
        {
            return _hyperVFacade.CreateSnapshot(VmName, Parameters);
        }

        public override JobMethodResult RemoveSnapshot(string snapshotId)
        {
            // Uses a new HyperVFacade rather than the _hyperVFacade field.
            return new HyperVFacade().DestroySnapshot(snapshotId);
        }
    }

    public class SnapshotFactory
    {
        /// <summary>
        /// snapshotId is accepted but not used; the VM's groups are queried again on every call.
        /// </summary>
        public static AbstractSnapshot Create(string vmName, CreateSnapshotRequestParams parameters, string snapshotId = null)
        {
            // Zero groups selects SimpleVmStrategy; one or more selects GroupVmStrategy.
            if (GuestCluster.GetGroupNames(vmName).Count == 0)
                return new SimpleVmStrategy(vmName, parameters);
            return new GroupVmStrategy(vmName,parameters);
        }
    }

}
