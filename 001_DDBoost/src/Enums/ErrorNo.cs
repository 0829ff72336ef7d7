namespace DDBoost.Enums;

/// <summary>
/// Enumeration of possible error numbers.
/// </summary>
public enum ErrorNo
{
    /// <summary>
    /// The operation succeeded.
    /// </summary>
    DD_ERR_NONE = 0,
    
    /// <summary>
    /// An open operation failed because the specified resource already exists, with no valid lock.
    /// </summary>
    DD_ERR_EXIST,
    
    /// <summary>
    /// The specified resource path could not be found.
    /// </summary>
    DD_ERR_NO_ENTRY,
    
    /// <summary>
    /// A required permission or lock could not be obtained to access a path or file.
    /// </summary>
    DD_ERR_ACCESS,
    
    /// <summary>
    /// An argument was invalid.  Typical causes include non-absolute paths or paths with trailing slashes.
    /// </summary>
    DD_ERR_INVALID,
    
    /// <summary>
    /// An operation failed because storage capacity was exceeded.
    /// </summary>
    DD_ERR_STORAGE_CAPACITY,

    /// <summary>
    /// A network, Data Domain system, or an internal error occurred during an I/O operation, or a remove directory operation.
    /// </summary>
    DD_ERR_IO,

    /// <summary>
    /// The library terminated during the execution of a library call.  Typically, retrying the call would succeed after re-instantiating the DDP_User type with a call to ddp_init().
    /// </summary>
    DD_ERR_TERMINATED,

    /// <summary>
    /// One of the fields in a parameter structure is incorrect, or a buffer length was insufficient.
    /// </summary>
    DD_ERR_FIELD,

    /// <summary>
    /// An unknown error occurred.
    /// </summary>
    DD_ERR_UNKNOWN,

    /// <summary>
    /// An attempt was made to perform an operation without having the necessary user privileges.
    /// </summary>
    DD_ERR_PRIVILEGE,

    /// <summary>
    /// A DDP_User connection cannot be established for the specified host name or IP address, or the DDP_User connection has been lost.
    /// </summary>
    DD_ERR_CONNECTION,

    /// <summary>
    /// The specified operation timed out.
    /// </summary>
    DD_ERR_TIMEOUT,

    /// <summary>
    /// The DDP_User connection to the Data Domain appliance/Data Domain Storage Unit is in an unexpected state.
    /// </summary>
    DD_ERR_STATE,

    /// <summary>
    /// The DDP_User connection to the Data Domain appliance/Data Domain Storage Unit failed because of incompatible DDBoost API/library versions.
    /// </summary>
    DD_ERR_INCOMPATIBLE_VERSION,

    /// <summary>
    /// Could not cancel the asynchronous operation using the handle.
    /// </summary>
    DD_ERR_CANCEL_HANDLE,

    /// <summary>
    /// Could not retrieve the status of the asynchronous operation using the handle.
    /// </summary>
    DD_ERR_FINISHED_HANDLE,

    /// <summary>
    /// A network error caused the connection to be unusable
    /// </summary>
    DD_ERR_NETWORK,

    /// <summary>
    /// The Data Domain appliance is read only.
    /// </summary>
    DD_ERR_READ_ONLY,

    /// <summary>
    /// An I/O was attempted to a file that wasn't opened in read mode and seekable
    /// </summary>
    DD_ERR_IO_MODE,

    /// <summary>
    /// Free space is restricted; operations that require space are restricted.
    /// </summary>
    DD_ERR_FREE_SPACE_RESTRICTED,

    /// <summary>
    /// The file in question is a replica and therefore not modifiable.
    /// </summary>
    DD_ERR_REPLICA,

    /// <summary>
    /// When using a file system with specific file size, we have to ensure that the small file and large file have the corresponding operation.
    /// </summary>
    DD_ERR_SMALL_FILE_LARGE_FILE_FS_MISMATCH,

    /// <summary>
    /// Only pread() and pwrite() is supported on a NODE_TYPE_SMALL_FILE.
    /// </summary>
    DD_ERR_SMALL_FILE_IO_OPERATION_UNSUPPORTED,
}
