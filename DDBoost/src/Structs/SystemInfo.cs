/*
 * Read-only copy of a native record: four 64-bit capacity counters followed by three fixed-length
 * text fields.
 */
using System.Runtime.InteropServices;

namespace DDBoost.Structs;

public readonly struct SystemInfo
{
    public readonly ulong total_capacity;
    public readonly ulong used_capacity;
    public readonly ulong available_capacity;
    public readonly ulong used_logical_capacity;

    /// <summary>
    /// Each string field is marshalled inline as 64 characters, terminator included.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public readonly string dds_model;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public readonly string dds_serial;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public readonly string ddos_version;
}
