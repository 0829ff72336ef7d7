/*
 * Moves virtual disk images and VM configuration between this host and DD Boost storage through
 * one shared DdBoostConnector. SetBackupDestination or Reconnect must set that connector before
 * any transfer method runs. Full uploads and downloads stream 512 KiB chunks and look up a static,
 * lock-guarded FileTransferStatus entry after each chunk. That entry reports progress, and once
 * CancelFileTransfer removes it, the loop stops and deletes the partial target. Incremental
 * backups copy only the ranges listed in the file made by DiskBackupService.CreateRctMap. Chunk
 * reads and writes retry up to three times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using DDBoost;
using DDBoost.Enums;
using DiscUtils;
using HyperVAgent.Extenstions;
using HyperVAgent.Logging;
using HyperVAgent.model;
using HyperVAgent.Models;
using HyperVAgent.model.vmMgmt;
using HyperV_Agent.Utilities;
using HyperVAgent.Wmi;
using HyperVAgent.Wmi.powerShell;
using HyperVAgent.Wmi.utils;
using HyperVAgent.WqlCommandBuilders;
using Newtonsoft.Json;
using HyperV_Agent.Exceptions;

namespace HyperV_Agent.FileTransfer
{
    public sealed class DdBoostService
    {
        private readonly WmiFacade _wmiFacade = new WmiFacade();
        private readonly HyperVFacade _hyperVFacade = new HyperVFacade();
        private readonly DdBoostFileService _ddBoostFileService = new DdBoostFileService();


        /// <summary>
        /// Attempts per chunk read or write, and the seconds slept after each failed attempt.
        /// </summary>
        private const int RetryCount = 3;
        private const int RetryPause = 5;
        /// <summary>
        /// Null until SetBackupDestination or Reconnect runs; every transfer method uses it
        /// directly.
        /// </summary>
        private DdBoostConnector _ddBoostConnector = null;

        private DdBoostService()
        {
        }

        /// <summary>
        /// Lazy creates the single instance on first use of Instance, and its default mode runs the
        /// factory once even when threads race.
        /// </summary>
        private static readonly Lazy<DdBoostService> ServiceInstance = new Lazy<DdBoostService>(() => new DdBoostService());
        /// <summary>
        /// Shared by all callers and keyed by the (FileId, TaskId) pair, and every access locks the
        /// list itself. A transfer counts as running while its entry exists; removal means it
        /// finished or was cancelled.
        /// </summary>
        private static readonly List<FileTransferStatus> FileTransferStatusList = new List<FileTransferStatus>();
        public static DdBoostService Instance => ServiceInstance.Value;

        /// <summary>
        /// Removing first under the same lock leaves one entry per pair, so registering again
        /// resets BytesTransferred to 0. Must run before UploadFull or DownloadFull, because
        /// without an entry they stop after the first chunk as if cancelled.
        /// </summary>
        public static void RegisterFileTransfer(string diskId, string taskId)
        {
            lock (FileTransferStatusList)
            {
                RemoveFileTransfer(diskId, taskId);
                FileTransferStatusList.Add(new FileTransferStatus(diskId, taskId));
            }
        }

        public void UploadFull(string diskId, string backupFileName, string taskId)
        {
            var disk = CimObjectsConverter.convertToDisk(_wmiFacade.getDisk(diskId));

            // Each chunk is written at the count of bytes read before it, so a short read does not
            // shift the chunks after it.
            var buffer = new byte[524288];
            var backupPath = DdPath.GetUnixPath(backupFileName);
            try
            {
                // A failed MkDir is only logged, and the upload goes on.
                _ddBoostConnector.MkDir(backupPath);
            }
            catch
            {
                NLogger.logger.Debug("Cannot create directory {path}", backupPath);
            }
            DdBoostFileService.TryDeleteFile(backupFileName, _ddBoostConnector);

            var handle = _ddBoostConnector.CreateFile(backupFileName);

            var shouldDeleteDdBoostFile = false;

            long offset = 0;
            try
            {
                using (var virtualDisk = VirtualDisk.OpenDisk(disk.path, FileAccess.Read))
                {                  
                    int bytesRead;
                    // The loop ends when the disk content returns 0 at its end. If every read
                    // fills the buffer, a 1 MiB disk gives two chunks written at offsets 0 and
                    // 524288.
                    while ((bytesRead = virtualDisk.Content.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        TryWriteToDdBoost(handle, buffer, bytesRead, offset);
                        offset += bytesRead;

                        // The entry is checked after the chunk is written, so a cancelled upload
                        // still writes one more chunk before it stops.
                        var fileTransfer = FindFileTransfer(diskId, taskId);
                        if (fileTransfer == null)
                        {
                            shouldDeleteDdBoostFile = true;
                            break;
                        }
                        fileTransfer.UpdateBytesTransferred(bytesRead);
                    }
                }
            }
            finally
            {
                // The handle is closed and the entry removed on success, cancel or error. A
                // DdBoostApiException from CloseFile is only logged, so it does not replace an
                // exception already in flight.
                try
                {
                    _ddBoostConnector.CloseFile(handle);
                }
                catch (DdBoostApiException ex) 
                {
                    NLogger.logger.Warn("Cannot close file: {backupFileName} ErrorNo {errorNo}", backupFileName, ex.ErrorNo);
                }
                RemoveFileTransfer(diskId, taskId);
            }

            // Deletion runs only on cancel and only after the handle is closed; after an error the
            // partial file stays.
            if (shouldDeleteDdBoostFile)
            {
                DdBoostFileService.TryDeleteFile(backupFileName, _ddBoostConnector);
            }
        }
        /// <summary>
        /// Reads the backup from offset 0 until a read returns 0 bytes and writes it in order
        /// through VirtualDiskWriter, whose writes must start at offset 0 and follow one another.
        /// diskPath must already hold an image that VirtualDisk.OpenDisk can open for writing.
        /// </summary>
        public void DownloadFull(string diskId, string diskPath, string backupFileName, string taskId)
        {
            var buffer = new byte[524288];

            var handle = _ddBoostConnector.OpenFile(backupFileName, FileFlags.Open_Read_Only);

            long offset = 0;
            var downloadCanceled = false;
            try
            {
                using (var virtualDisk = VirtualDisk.OpenDisk(diskPath, FileAccess.ReadWrite))
                {
                    var virtualDiskWriter = new VirtualDiskWriter(virtualDisk);
                    
                    int bytesRead;
                    while ((bytesRead = TryReadFromDdBoost(handle, buffer, buffer.Length, offset)) > 0)
                    {
                        virtualDiskWriter.Write(buffer, 0, bytesRead);
                        offset += bytesRead;

                        var fileTransfer = FindFileTransfer(diskId, taskId);
                        if (fileTransfer == null)
                        {
                            downloadCanceled = true;
                            break;
                        }
                        fileTransfer.UpdateBytesTransferred(bytesRead);
                    }
                }
            }
            finally
            {
                try
                {
                    _ddBoostConnector.CloseFile(handle);
                }
                catch (DdBoostApiException ex)
                {
                    NLogger.logger.Warn("Cannot close file: {backupFileName} ErrorNo {errorNo}", backupFileName, ex.ErrorNo);
                }
                RemoveFileTransfer(diskId, taskId);
            }

            // On cancel the partly written local disk file is deleted, after both the disk and the
            // DD handle are closed.
            if (downloadCanceled)
            {
                FileUtils.TryDeleteFile(diskPath);
            }
        }

        /// <summary>
        /// Keeps the current connection while it still answers with a DDOS version. Otherwise it
        /// disposes the old one, if any, and opens a new one.
        /// </summary>
        public void SetBackupDestination(DdBoostBackupDestination backupDestination)
        {
            if (_ddBoostConnector != null)
            {
                try
                {
                    var result = _ddBoostConnector.GetSystemInfo();
                    if (!string.IsNullOrEmpty(result.ddos_version))
                        return;
                }
                catch
                {
                    NLogger.logger.Warn("DDBoost Api is disconnected. Try to reconnect.");
                }
            }
            else
            {
                NLogger.logger.Warn("DDBoost Api is not connected. Try to connect.");
            }

            // Reached when there is no connector, or the probe threw or returned an empty version.
            // backupDestination is used only here, so a changed destination does not replace a
            // connection that still answers.
            _ddBoostConnector?.Dispose();
            _ddBoostConnector = new DdBoostConnector(backupDestination);
        }

        /// <summary>
        /// Unlike SetBackupDestination, this always drops the current connector and opens a new
        /// one.
        /// </summary>
        public void Reconnect(DdBoostBackupDestination backupDestination)
        {
            _ddBoostConnector?.Dispose();
            _ddBoostConnector = new DdBoostConnector(backupDestination);
        }

        /// <summary>
        /// Disposes the connector when the instance is collected. Exceptions are caught and logged
        /// because an exception escaping a finalizer ends the process.
        /// </summary>
        ~DdBoostService()
        {
            try
            {
                _ddBoostConnector?.Dispose();
            }
            catch (Exception e)
            {
                NLogger.logger.Warn(e);
            }
        }

        /// <summary>
        /// Writes the archive that HyperVFacade builds for the VM to exportConfPath combined with
        /// backupFileName on the DD side, and returns backupFileName unchanged.
        /// </summary>
        public string UploadConfiguration(string vmName, string exportConfPath, string backupFileName)
        {
            var filePath = _hyperVFacade.CreateVmConfigurationArchive(vmName);

            NLogger.logger.Debug("Reading VM configuration from {filePath}...", filePath);
            _ddBoostFileService.WriteFileToDdBoost(filePath, DdPath.CombinePath(exportConfPath, backupFileName), _ddBoostConnector, true);

            return backupFileName;
        }

        public void UploadFile(string sourceFile, string destinationFile)
        {
            NLogger.logger.Debug("Write file to DD from: " + sourceFile + " to: " + destinationFile);
            _ddBoostFileService.WriteFileToDdBoost(sourceFile, destinationFile, _ddBoostConnector, true);
        }

        /// <summary>
        /// Runs the upload on the calling thread. The entry registered under destinationFile lets
        /// GetFileTransferStatus report it as unfinished until the finally block removes it,
        /// whether the upload succeeds or fails.
        /// </summary>
        public void UploadFileNonBlocking(string sourceFile, string destinationFile, string taskId)
        {
            NLogger.logger.Debug("Unblocking write file to DD from: " + sourceFile + " to: " + destinationFile);
            RegisterFileTransfer(destinationFile, taskId);
            try
            {
                UploadFile(sourceFile, destinationFile);
            }
            catch (Exception ex)
            {
                NLogger.logger.Debug($"File upload error {ex}");
                throw;
            }
            finally
            {
                RemoveFileTransfer(destinationFile, taskId);
            }
        }

        public void UploadMetaContent(string destinationPath, string diskMetDefinition)
        {
            NLogger.logger.Debug("Writting diskmeta configuration to {destinationPath}...", destinationPath);

            _ddBoostFileService.WriteStringToDdBoost(destinationPath, diskMetDefinition, _ddBoostConnector, true);
        }

        /// <summary>
        /// Writes diskDefinitionJson, not the contents of filePath, to a DD file named after
        /// filePath's last segment under exportConfigurationPath, and returns filePath.
        /// </summary>
        public string UploadMetaFiles(string filePath, string exportConfigurationPath, string diskDefinitionJson)
        {
            NLogger.logger.Debug("Reading VM configuration from {filePath}...", filePath);

            _ddBoostFileService.WriteStringToDdBoost(DdPath.CombinePath(exportConfigurationPath, Path.GetFileName(filePath)), diskDefinitionJson, _ddBoostConnector, true);

            return filePath;
        }


        /// <summary>
        /// A missing entry is reported as finished, so completed, cancelled and never-registered
        /// transfers look the same. A running entry is returned as the live object, so its
        /// BytesTransferred keeps growing while the transfer runs.
        /// </summary>
        public static FileTransferStatus GetFileTransferStatus(string diskId, string taskId)
        {
            return FindFileTransfer(diskId, taskId) ?? FileTransferStatus.GetFinishedStatus();
        }

        /// <summary>
        /// Only removes the entry; the running upload or download loop sees this after its current
        /// chunk and stops.
        /// </summary>
        public static void CancelFileTransfer(string diskId, string taskId)
        {
            RemoveFileTransfer(diskId, taskId);
        }

        /// <summary>
        /// Nothing happens when exportConfigurationPath.IsNotEmpty() is false. Otherwise the
        /// target's parent folder is created before the DD file is copied into it.
        /// </summary>
        public void DownloadConfiguration(string exportConfigurationPath, string backupFileName)
        {
            if (exportConfigurationPath.IsNotEmpty())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(exportConfigurationPath) ?? "");
                _ddBoostFileService.ReadFileFromDdBoost(backupFileName, exportConfigurationPath, _ddBoostConnector, true);
            }
        }

        /// <summary>
        /// Only DdBoostApiException is retried; other exceptions pass straight out. Each failure
        /// sleeps 5 s, and continue jumps to the retryCount &lt; RetryCount test. The third failure
        /// rethrows after its own sleep: attempts start near 0, 5 and 10 s, and the throw comes
        /// near 15 s.
        /// </summary>
        private int TryReadFromDdBoost(int fileHandle, byte[] buffer, long count, long offset)
        {
            // it's used the retry mechanizm because of intermittent network errors
            var retryCount = 0;
            int retbytes;
            do
            {
                try
                {
                    retbytes = (int)_ddBoostConnector.ReadFile(fileHandle, buffer, count, offset);
                }
                catch (DdBoostApiException apiException)
                {
                    retryCount++;
                    NLogger.logger.Warn($"Transfer disk retry({retryCount}/{RetryCount}) {apiException.ErrorNo} {apiException.Message}");
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(RetryPause));
                    if (retryCount == RetryCount)
                        throw;
                    continue;
                }
                return retbytes;
            } while (retryCount < RetryCount);

            // not used
            return 0;
        }

        /// <summary>
        /// Uses the same retry scheme as TryReadFromDdBoost. UploadFull ignores the returned count
        /// and advances its offset by bytesRead.
        /// </summary>
        private int TryWriteToDdBoost(int handle, byte[] buf, long count, long offset)
        {
            // it's used the retry mechanizm because of intermittent network errors
            var retryCount = 0;
            int retbytes;
            do
            {
                try
                {
                    retbytes = (int)_ddBoostConnector.WriteToFile(handle, buf, count, offset);
                }
                catch (DdBoostApiException apiException)
                {
                    retryCount++;
                    NLogger.logger.Warn($"Transfer disk retry({retryCount}/{RetryCount}) {apiException.ErrorNo} {apiException.Message}");
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(RetryPause));
                    if (retryCount == RetryCount)
                        throw;
                    continue;
                }
                return retbytes;
            } while (retryCount < RetryCount);

            // not used
            return 0;
        }

        /// <summary>
        /// Matches both ids with ordinal string equality. The lock is re-entrant, so
        /// RegisterFileTransfer can call RemoveFileTransfer while it holds the lock.
        /// </summary>
        private static FileTransferStatus FindFileTransfer(string diskId, string taskId)
        {
            lock (FileTransferStatusList)
                return FileTransferStatusList.FirstOrDefault(f => f.FileId == diskId && f.TaskId == taskId);
        }

        private static void RemoveFileTransfer(string diskId, string taskId)
        {
            lock (FileTransferStatusList)
                FileTransferStatusList.RemoveAll(f => f.FileId == diskId && f.TaskId == taskId);
        }

        /// <summary>
        /// Entries are matched in destinationPath by file name only and deleted first, because
        /// ExtractToDirectory throws when a target file exists. A file that cannot be deleted is
        /// only logged, so extraction then fails on it. The archive is deleted only after
        /// extraction succeeds.
        /// </summary>
        public static void UnzipConfigFiles(string compressedConfigurationFile, string destinationPath)
        {
            using (var settingsZipArchive = ZipFile.Open(compressedConfigurationFile, ZipArchiveMode.Read))
            {
                foreach (var file in settingsZipArchive.Entries)
                {
                    string path = System.IO.Path.Combine(destinationPath, file.Name);

                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch(Exception ex)
                        {
                            NLogger.logger.Debug("Trying delete file: " + path + " Error: " + ex.Message);
                        }
                    }
                }

                settingsZipArchive.ExtractToDirectory(destinationPath);
            }

            File.Delete(compressedConfigurationFile);
        }

        /// <summary>
        /// Copies each range listed in the CreateRctMap file from its offset in the local virtual
        /// disk to the same offset in destinationFile, which is opened with truncation. The handle
        /// is closed, the transfer entry removed and the range file deleted on both success and
        /// failure.
        /// </summary>
        public async Task WriteRawIncrementDataToDdBoostAsync(
            string diskPath,
            string rctFilePath,
            string destinationFile,
            string diskId,
            string taskGuid)
        {
            NLogger.logger.Debug("[" + taskGuid + "] Reading incremental data from a previously created file: " + rctFilePath);
            NLogger.logger.Debug("[" + taskGuid + "] The virtual disk changes will be written from: " + diskPath + " to: " + destinationFile);

            var fileHandle = _ddBoostConnector.OpenFile(destinationFile, FileFlags.Write_Only_Truncate);
            try
            {
                using (var virtualDisk = VirtualDisk.OpenDisk(diskPath, FileAccess.Read))
                {
                    // Each line is an entry's compact JSON wrapped as a JSON string. Substring
                    // drops the outer quotes and the Replace calls drop the escaping backslashes,
                    // so "{\"byteOffset\":0}" becomes {"byteOffset":0}. Lines are read and parsed
                    // lazily as the foreach advances.
                    var changedSectors = File
                        .ReadLines(rctFilePath)
                        .Select(line => line.Substring(1, line.Length - 2).Replace("\\\\", "").Replace("\\", ""))
                        .Select(line => JsonConvert.DeserializeObject<RctMapEntry>(line));

                    foreach (var entry in changedSectors)
                    {
                        // A new buffer sized to each range is allocated. A range larger than
                        // int.MaxValue bytes does not fit in one buffer.
                        var buffer = new byte[entry.byteLength];
                        NLogger.logger.Debug("[O]:" + entry.byteOffset + "\t-\t[L]:" + entry.byteLength);

                        virtualDisk.Content.Seek((long)entry.byteOffset, SeekOrigin.Begin);
                        // ReadAsync may return fewer bytes than asked, so it is called until the range
                        // is read, and only the bytes read are written.
                        int read = 0, bytesRead;
                        while (read < buffer.Length && (bytesRead = await virtualDisk.Content.ReadAsync(buffer, read, buffer.Length - read)) > 0)
                            read += bytesRead;
                        // Writing at entry.byteOffset places each range at the same offset it has
                        // on the disk.
                        DdBoostFileService.WriteBufferToDdBoost(buffer, (ulong)read, entry.byteOffset, fileHandle, _ddBoostConnector);
                    }
                }
            }
            finally
            {
                _ddBoostConnector.CloseFile(fileHandle);
                RemoveFileTransfer(diskId, taskGuid);
                FileUtils.TryDeleteFile(rctFilePath);
            }
        }
    }
}
