namespace DDBoost.Enums;

/// <summary>
/// Enumeration of possible error numbers.
/// Native codes (0, and 5000 and above) must match the native library's exactly, since results cross
/// the interop boundary as plain ints; the members with no native code come first and take 1 to 19.
/// Codes are not contiguous after 5014 and are listed out of numeric order, so never
/// renumber, sort by insertion, or assume a range; a code missing here still casts to ErrorNo but
/// has no named member.
/// </summary>
public enum ErrorNo : int
{
    /// <summary>
    /// The operation succeeded.
    /// Zero is the only success value; every native failure code is 5000 or above.
    /// </summary>
    DD_ERR_NONE                 = 0,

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

    // Native codes, fixed by the native library.
    DD_ERR_ERROR_NOT_SET        = 5000,
    DD_ERR_NOMEM                = 5001,
    DD_ERR_OVERFLOW             = 5002,
    DD_ERR_UNDERFLOW            = 5003,
    DD_ERR_UNMATCHED            = 5004,
    DD_ERR_FULL                 = 5005,
    DD_ERR_EMPTY                = 5006,
    DD_ERR_NOTIMPL              = 5007,
    DD_ERR_INVALID_ARG          = 5008,
    /// <summary>
    /// A network, Data Domain system, or an internal error occurred during an I/O operation, or a remove directory operation.
    /// </summary>
    DD_ERR_IO                   = 5009,
    DD_ERR_FAILED_DRIVE         = 5010,
    DD_ERR_CORRUPTED            = 5011,
    DD_ERR_INUSE                = 5012,
    DD_ERR_INTR                 = 5013,
    DD_ERR_UNINITIALIZED        = 5014,
    /// <summary>
    /// Out of numeric order on purpose of matching the native value; 5957 sits after the retention
    /// lock codes 5955 and 5956.
    /// </summary>
    DD_ERR_ALREADY_SET          = 5957,
    DD_ERR_NO_LICENSE           = 5073,
    /// <summary>
    /// An open operation failed because the specified resource already exists, with no valid lock.
    /// </summary>
    DD_ERR_EXIST                = 5056,
    DD_ERR_STALE                = 5057,
    DD_ERR_TYPE                 = 5025,
    DD_ERR_ILLEGAL              = 5037,
    DD_ERR_SYNTAX               = 5039,
    DD_ERR_SYSTEM               = 5040,
    DD_ERR_ABORTED              = 5032,
    /// <summary>
    /// Distinct from DD_ERR_ABORTED at 5032, so check both when testing for any abort.
    /// </summary>
    DD_ERR_SYS_ABORTED          = 5338,
    DD_ERR_NUM_ARGS             = 5033,
    DD_ERR_PERM                 = 5075,
    /// <summary>
    /// An attempt was made to perform an operation without having the necessary user privileges.
    /// </summary>
    DD_ERR_PRIVILEGE            = 5034,
    DD_ERR_NOTEMPTY             = 5043,
    /// <summary>
    /// The Data Domain appliance is read only.
    /// </summary>
    DD_ERR_READ_ONLY            = 5044,
    DD_ERR_NOT_SUPPORTED        = 5045,
    DD_ERR_NOT_FOUND            = 5049,
    DD_ERR_FILE_IS_DIR          = 5066,
    DD_ERR_INVALID_SEQ_NUM      = 5083,
    DD_ERR_RPC_CONN_FAIL        = 5028,
    DD_ERR_RPC_OP               = 5029,
    DD_ERR_RPC                  = 5036,
    DD_ERR_RPC_CORRUPTED        = 5068,
    DD_ERR_NOT_STARTED          = 5031,
    DD_ERR_RSS_AUTH_ERR         = 5076,
    DD_ERR_OST_BAD_STATE_SEQ    = 5077,
    DD_ERR_OST_RSS_STREAM_CLOSED= 5078,
    DD_ERR_STREAM_ID_CORRUPTED  = 5089,
    DD_ERR_ACCT_EXPIRED         = 5092,
    DD_ERR_PWD_EXPIRED          = 5093,
    DD_ERR_PWD_INVALID          = 5094,
    DD_ERR_FM_NOSPC             = 5175,
    DD_ERR_FM_ENOENT            = 5183,
    DD_ERR_ATTRNOENT            = 5189,
    DD_ERR_FM_HARD_QUOTA_EXCEEDED= 5194,
    DD_ERR_SSL                  = 5341,
    DD_ERR_SSL_CERT_FQDN_NO_MATCH= 5400,
    DD_ERR_SSL_NO_PEER_CERT      = 5401,
    DD_ERR_SSL_BAD_CERT          = 5402,
    DD_ERR_FIPS_FAILED          = 5403,
    DD_ERR_DDCL_CANCEL_REQUESTED= 5517,
    DD_ERR_DDCL_FIXED_SEGMENT  = 5518,
    DD_ERR_DDCL_STREAM_LIMIT   = 5519,
    DD_ERR_RETENTION_LOCKED    = 5520,
    DD_ERR_CANNOT_RESV_STREAM  = 5521,
    DD_ERR_REPL_NO_STREAMS     = 5539,
    DD_ERR_HA_FILE_RECOVERY_FAILED  = 5548,
    DD_ERR_CLOUD_TIME               = 5742,
    DD_ERR_MDTAG_OBJECT_NOT_FOUND   = 5888,
    DD_ERR_MDTAG_TAG_NOT_FOUND      = 5889,
    DD_ERR_MDTAG_DISABLED           = 5890,
    DD_ERR_SO_NODE_UNAVAILABLE      = 5913,
    DD_ERR_FILES_NOT_COLOCATED      = 5954,
    DD_ERR_ILLEGAL_RETENTION_LOCK_MIN_TIME = 5955,
    DD_ERR_ILLEGAL_RETENTION_LOCK_MAX_TIME = 5956
}
