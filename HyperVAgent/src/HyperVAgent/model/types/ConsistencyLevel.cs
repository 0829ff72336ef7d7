/*
 * Two consistency levels, application-consistent and crash-consistent, valued 1 and 2.
 */
#pragma warning disable 1591

namespace HyperVAgent.model.types
{
    public enum ConsistencyLevel
    {
        APPLICATION_CONSISTENT = 0x1,
        CRASH_CONSISTENT = 0x2
    }
}
