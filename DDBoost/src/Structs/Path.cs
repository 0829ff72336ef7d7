using System.Runtime.InteropServices;

namespace DDBoost.Structs;

public readonly struct Path
{
    /// <summary>
    /// Name of the storage unit the path lives in, passed as a pointer to an ANSI C string.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public readonly string su_name;

    /// <summary>
    /// Path inside the storage unit, passed as a pointer to an ANSI C string.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public readonly string path_name;
}
