/*
 * Declares the native entry points of the DDBoost library as P/Invoke signatures. Every call uses
 * the cdecl convention and passes managed strings as ANSI text. Most calls report their outcome as
 * an ErrorNo, and ddp_errstr turns such a code into a pointer to a message. Native objects come
 * back through out IntPtr parameters and are passed into later calls. By parameter name, the
 * instance from ddp_instance_create feeds ddp_connect_with_user_pwd, whose connection feeds the
 * directory, file, clone and info calls. The handle from ddp_open_file feeds ddp_read, ddp_write
 * and ddp_close_file. Nothing here frees those native objects, so each one needs its matching
 * disconnect, close or destroy call.
 */
using System;
using System.Runtime.InteropServices;

namespace DDBoost;

using DDBoost.Enums;
using DDBoost.Structs;

/// <summary>
/// Provides low level access to the DDBoost API.  These are directly translated and do not do
/// automatic memory management. As such, it's easy to use them incorrectly and cause the runtime to crash.
/// It's highly recommended to use the higher level API in <see cref="Ddboost"/>.
/// </summary>
internal static class DdBoostApi
{
    /// <summary>
    /// The name of the DLL file.
    /// </summary>
    private const string DdBoostDllName = "libDDBoost.dll";
    
    /// <undocumented name="ddp_errstr" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern IntPtr ddp_errstr(ErrorNo ddErrNo);
    /// <undocumented name="ddp_init" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_init(string module_name);
    /// <undocumented name="ddp_instance_create" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_instance_create(int buffer_size, ref ClientInfo client_info, out IntPtr ret_inst);
    /// <undocumented name="ddp_connect_with_user_pwd" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_connect_with_user_pwd(IntPtr instd,
        string hostname,
        IntPtr col_name,
        string username,
        string passwd,
        out IntPtr ret_conn);
    /// <undocumented name="ddp_disconnect" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern int ddp_disconnect(IntPtr connd);
    /// <undocumented name="ddp_instance_destroy" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_instance_destroy(IntPtr instd);
    /// <undocumented name="ddp_shutdown" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_shutdown();
    /// <undocumented name="ddp_mkdir" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_mkdir(IntPtr connd, ref Path path, uint mode);
    /// <undocumented name="ddp_rmdir" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_rmdir(IntPtr connd, ref Path path);
    /// <undocumented name="ddp_rmdir_rf" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_rmdir_rf(IntPtr connd, ref Path path);
    /// <undocumented name="ddp_open_file" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_open_file(IntPtr connd, ref Path path, Int32 flags, Int32 mode, out IntPtr ret_handle);
    /// <undocumented name="ddp_close_file" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_close_file(IntPtr handle);
    /// <undocumented name="ddp_write" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_write(IntPtr handle,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)]
        Byte[] buf, Int64 count, Int64 offset, out IntPtr bytes_written);
    /// <undocumented name="ddp_get_version" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_get_version(out VersionInfo ddp_ver);
    /// <undocumented name="ddp_unlink" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_unlink(IntPtr connd, ref Path path);
    /// <undocumented name="ddp_clone_with_flags" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_clone_with_flags(IntPtr connd, ref Path src_path, ref Path dst_path, Int32 flags,
        out IntPtr handle);
    /// <undocumented name="ddp_clone" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_clone(IntPtr connd, ref Path src_path, ref Path dst_path, bool force_clone);
    /// <undocumented name="ddp_clone_start" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_clone_start(IntPtr connd, ref Path src_path, ref Path dst_path, bool force_clone,
        out IntPtr handle);
    /// <undocumented name="ddp_clone_status" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_clone_status(IntPtr connd, ref Path src_path, ref Path dst_path, Int64 handle,
        Int32 timeout, out IntPtr complete);
    /// <undocumented name="ddp_rmdir_start" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_rmdir_start(IntPtr connd, ref Path path, out IntPtr handle);
    /// <undocumented name="ddp_rmdir_status" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_rmdir_status(IntPtr connd, ref Path path, Int64 handle, Int32 timeout,
        out IntPtr complete);

    /// <undocumented name="ddp_get_system_info" />
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_get_system_info(IntPtr connd, out SystemInfo sys_info);
    /// <summary>
    /// Reads up to count bytes from an open file handle into buf, starting at offset in the file.
    /// SizeParamIndex = 2 is zero-based, so it points at count, not at buf. [In, Out] lets the
    /// bytes the native side writes show up in the managed array after the call. By its name,
    /// bytes_read tells how many bytes were actually placed in buf. For example, reading with a
    /// 4096-byte array, count 4096 and offset 8192 targets file bytes 8192 to 12287. Only the first
    /// bytes_read entries of the array should then be used. A count larger than buf.Length would
    /// ask the native side to write past the end of the array.
    /// </summary>
    [DllImport(DdBoostDllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal static extern ErrorNo ddp_read(IntPtr handle,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)]
        [In, Out] Byte[] buf, Int64 count, Int64 offset, out IntPtr bytes_read);
}
