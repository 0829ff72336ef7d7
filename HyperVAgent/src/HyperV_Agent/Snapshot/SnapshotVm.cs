/*
 * Creates a snapshot by letting SnapshotFactory choose the group or single-VM strategy for the VM,
 * then running that strategy's CreateSnapshot.
 */
using HyperV_Agent.Snapshot.Strategy;
using HyperVAgent.model;

namespace HyperV_Agent.Snapshot
{

    public class SnapshotVm
    {
        public static JobMethodResult CreateSnapshot(string vmName, CreateSnapshotRequestParams parameters)
        {
            return SnapshotFactory.Create(vmName, parameters).CreateSnapshot();
        }
    }
}
