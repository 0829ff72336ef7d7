/*
 * Base class for snapshot strategies: it holds the VM name and request parameters given at
 * construction and declares create and remove, which GroupVmStrategy and SimpleVmStrategy
 * implement.
 */
using HyperVAgent.model;

namespace HyperV_Agent.Snapshot.Strategy
{
    public abstract class AbstractSnapshot
    {
        protected string VmName { get; set; }
        protected CreateSnapshotRequestParams Parameters { get; set; }

        protected AbstractSnapshot(string vmName, CreateSnapshotRequestParams parameters)
        {
            this.VmName = vmName;
            this.Parameters = parameters;
        }

        public abstract JobMethodResult CreateSnapshot();
        public abstract JobMethodResult RemoveSnapshot(string snapshotId);
    }
}
