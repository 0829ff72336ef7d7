/*
 * Holds the connection details, paths, buffer size and JSON text for one DdBoost backup
 * destination as plain properties, with no validation or defaults beyond null and zero.
 */
using HyperVAgent.model;

namespace HyperV_Agent.model
{
    public class DdBoostBackupDestinationDTO
    {
        public string Host { get; set; }
        public string StorageUnit { get; set; }
        public string AccountName { get; set; }
        public string Password { get; set; }
        public string MountedPath { get; set; }
        public int BufferSize { get; set; }
        public string BackupFileName { get; set; }
        public string DiskPath { get; set; }
        public string ExportConfigurationPath { get; set; }
        public string DiskDefinitionJson { get; set; }
    }
}
