/*
 * Native version record with four one-byte numeric parts, each 0–255, then a 32-character inline
 * build string.
 */
using System.Runtime.InteropServices;

namespace DDBoost.Structs;

public readonly struct VersionInfo
{
    public readonly byte v_major;
    public readonly byte v_minor;
    public readonly byte v_patch;
    public readonly byte v_engineering;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public readonly string v_build;
}
