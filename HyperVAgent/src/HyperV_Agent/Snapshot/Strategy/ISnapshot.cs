/*
 * Contract for strategies that create a snapshot of a named VM and return a JobMethodResult.
 */
using System.Management.Automation;
using HyperVAgent.WqlCommandBuilders;
using HyperVAgent.Logging;
using HyperVAgent.model;

namespace HyperV_Agent.Snapshot.Strategy
{
    public interface ISnapshot
    {
        JobMethodResult CreateSnapshot(string vmName, CreateSnapshotRequestParams parameters);
    }
}
