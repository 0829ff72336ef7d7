/*
 * Receives uploads as HTTP content and writes them into place. A Snappy-compressed raw image goes
 * into an existing virtual disk file, and a zipped VM configuration goes into a folder.
 * Configuration uploads resolve every entry path first and refuse any that leave the target
 * folder. They then delete clashing files, extract, and rename the extracted files to a new base
 * name that keeps each extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DiscUtils;
using HyperVAgent.Logging;
using HyperV_Agent.Utilities;
using NLog;
using Snappier;

namespace HyperV_Agent.FileTransfer
{
    public class UploadService
    {
        public static async Task UploadFull(string diskPath, StreamContent content)
        {
            var fileLength = new FileInfo(diskPath).Length;

            // leaveOpen keeps the request stream open when the Snappy stream is disposed. The 32
            // MiB BufferedStream batches the decompressed data for the disk writes.
            using (var decompressionStream = new SnappyStream(await content.ReadAsStreamAsync(), CompressionMode.Decompress, leaveOpen: true))
            using (var bufferedDecompressionStream = new BufferedStream(decompressionStream, 32 * 1024 * 1024))
            using (var virtualDisk = VirtualDisk.OpenDisk(diskPath, FileAccess.ReadWrite))
            {
                // All() is true for an empty list, so Any() is needed to require at least one
                // layer; a null layer counts as not sparse.
                var canBeSparse = virtualDisk.Layers.All(layer => layer?.IsSparse ?? false) && virtualDisk.Layers.Any();
                if (!canBeSparse) 
                {
                    NLogger.logger.Warn("[Warn] The disk cannot be sparse " + diskPath);
                }

                // The sparse copy skips all-zero 512-byte chunks. It is used only when the file is
                // smaller than the disk's capacity, such as a 4 GiB file for a 100 GiB disk; a
                // file already at full size gets a plain copy.
                if (canBeSparse && fileLength < virtualDisk.Capacity) // original Capacity is bigger then File
                {  
                    await new SparseDisk().CopyToAsync(bufferedDecompressionStream, virtualDisk.Content);
                }
                else
                {
                    await bufferedDecompressionStream.CopyToAsync(virtualDisk.Content);
                }
            }
        }

        public static async Task UploadConfiguration(string destinationPath, StreamContent content, string newFileName)
        {
            NLogger.logger.Debug("Upload configuration to " + destinationPath);
            var multipartStream = await content.ReadAsMultipartAsync();

            using (var fileContent = (StreamContent)multipartStream.Contents[0])
            using (var zipArchive = new ZipArchive(await fileContent.ReadAsStreamAsync(), ZipArchiveMode.Read))
            {
                // Every path is checked before anything is deleted or written, so one entry
                // outside the folder aborts the whole upload.
                var entryPaths = GetEntryPaths(zipArchive, destinationPath);
                // Existing files are removed because ExtractToDirectory throws when a target file
                // already exists.
                RemoveFiles(entryPaths);
                NLogger.logger.Debug("Upload configuration to " + destinationPath);
                zipArchive.ExtractToDirectory(destinationPath);
                NLogger.logger.Debug("files: " + string.Join(",", zipArchive.Entries));
                NLogger.logger.Debug("Change names to " + newFileName);
                RenameFiles(entryPaths, newFileName);
            }
        }

        private static List<string> GetEntryPaths(ZipArchive zipArchive, string destinationPath)
        {
            var basePath = Path.GetFullPath(destinationPath);
            // The trailing separator keeps a sibling folder from passing. For the base C:\vm\, the
            // path C:\vm2\a is rejected while C:\vm\a passes, and case is ignored.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;

            var paths = new List<string>();
            foreach (var entry in zipArchive.Entries)
            {
                var path = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
                if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry '" + entry.FullName + "' is outside of " + destinationPath);
                paths.Add(path);
            }
            return paths;
        }

        public static void RemoveFiles(IEnumerable<string> filesToDelete)
        {
            foreach (var filePath in filesToDelete.Where(File.Exists))
            {
                File.Delete(filePath);
            }
        }

        private static void RenameFiles(IEnumerable<string> filesToRename, string newFileName)
        {
            if (newFileName.IsNullOrEmpty())
                return;

            foreach (var filePath in filesToRename.Where(File.Exists))
            {
                MoveFile(filePath, GetNewFileName(filePath, newFileName));
            }
        }

        private static void MoveFile(string source, string destination) 
        {
            // A target equal to the source ignoring case is skipped, since deleting the
            // destination would delete the source itself.
            if (string.Compare(source, destination, StringComparison.OrdinalIgnoreCase) == 0)
                return;

            // Ensure that the target does not exist.
            if(File.Exists(destination))
                File.Delete(destination);
             File.Move(source, destination);
        }

        private static string GetNewFileName(string fileName, string newFileName)
        {
            // For example, C:\vm\old.vmcx with newFileName "new" becomes C:\vm\new.vmcx.
            return Path.Combine(Path.GetDirectoryName(fileName) ?? "", newFileName + Path.GetExtension(fileName));
        }
    }
}
