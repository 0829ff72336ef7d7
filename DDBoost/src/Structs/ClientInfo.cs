/*
 * Holds a client type code and its text, laid out for native marshalling.
 */
using System.Runtime.InteropServices;

namespace DDBoost.Structs;

public readonly struct ClientInfo
{
    public readonly uint cl_type;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public readonly string cl_info;
}
