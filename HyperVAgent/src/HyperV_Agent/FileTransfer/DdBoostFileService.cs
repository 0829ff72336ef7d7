/*
 * Copies data between the local file system and DdBoost storage through a DdBoostConnector that
 * the caller supplies; this class never opens or disposes the connector. Reads stream a remote
 * file into a local one chunk by chunk. Writes first optionally delete the target, then create
 * each missing parent folder, then create the file and write either one UTF-8 string or a local
 * file streamed in chunks. Every path that obtains a file descriptor closes it in a finally block.
 * Objects are stored as compact JSON using the date converter from VmSerialization.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using DDBoost;
using DDBoost.Enums;
using HyperV_Agent.PowerShell.HyperV.VmUtils;
using Newtonsoft.Json.Converters;
using NLog;

namespace HyperV_Agent.FileTransfer
{
    public class DdBoostFileService
    {
        /// <summary>
        /// Default chunk size of 512 KiB; it sets the buffer size.
        /// </summary>
        private readonly long _bufferSize = 512 * 1024;

        /// <summary>
        /// The value becomes the length of the byte array allocated for each copy, so it bounds
        /// memory per call; with zero, reader.Read in WriteFileToDdBoost returns 0 at once and
        /// nothing is copied.
        /// </summary>
        public DdBoostFileService(long bufferSize)
        {
            _bufferSize = bufferSize;
        }

        public DdBoostFileService()
        {
        }

        /// <summary>
        /// Put file of any size from DdBoost storage to local file system
        /// </summary>
        public void ReadFileFromDdBoost(string srcFileName, string dstFileName, DdBoostConnector ddBoostConnector, bool overwrite = true)
        {
            /*
             * string srcFileName - unix path;
             * dstFileName - windows path;
             */

            byte[] buffer = new byte[_bufferSize];
            // The descriptor is taken before the try, so there is nothing to close if OpenFile
            // throws; everything after it, including creating the local file, is covered by the
            // finally.
            int fd = ddBoostConnector.OpenFile(srcFileName, FileFlags.None);
            long offset = 0;
            try
            {
                // With overwrite false, FileMode.CreateNew throws IOException when the local file
                // already exists, and the finally still closes the remote descriptor.
                using (BinaryWriter bw =
                    new BinaryWriter(File.Open(dstFileName, overwrite ? FileMode.Create : FileMode.CreateNew)))
                {
                    long readData;
                    // The offset is the count of bytes read so far, so a short read moves it by
                    // what it read.
                    while ((readData = ddBoostConnector.ReadFile(fd, buffer, buffer.Length, offset)) >
                           0)
                    {
                        // Only the readData bytes filled by this read are written, so a short last
                        // chunk carries no stale bytes from the previous one.
                        bw.Write(buffer, 0, (int)readData);
                        offset += readData;
                    }

                    bw.Flush();
                }
            }
            finally
            {
                ddBoostConnector.CloseFile(fd);
            }
        }

        /// <summary>
        /// Serializes object into a JSON file on DdBoost storage
        /// </summary>
        public void WriteObjectToDdBoost<T>(string fileName, T data, DdBoostConnector ddBoostConnector,
            bool overwrite = true)
        {
            // Formatting.None gives single-line JSON; null members are left out, enums are written
            // by name and dates use VmSerialization's pattern, matching the converters that
            // VmSerialization.GetFromJson reads with.
            string jsonData = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings
            {
                Converters = new JsonConverter[] { new VmSerialization().DateConverter(), new StringEnumConverter() },
                NullValueHandling = NullValueHandling.Ignore
            });
            WriteStringToDdBoost(fileName, jsonData, ddBoostConnector, overwrite);
        }

        public void WriteStringToDdBoost(string fileName, string data, DdBoostConnector ddBoostConnector,
            bool overwrite = true)
        {
            // Deleting first means CreateFile starts from an absent file; if the file is missing,
            // TryDeleteFile swallows the DdBoostApiException and only logs a debug line.
            if (overwrite)
            {
                TryDeleteFile(fileName, ddBoostConnector);
            }
            CreatePathForNewFile(fileName, ddBoostConnector);
            // The second argument is 644 written in octal, built as 6*64 + 4*8 + 4 = 420 decimal.
            int fd = ddBoostConnector.CreateFile(fileName, 6 * 8 * 8 + 4 * 8 + 4);
            try
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);
                // The whole payload goes out in one WriteToFile call at offset 0, so it must fit
                // in a single byte array.
                ddBoostConnector.WriteToFile(fd, buffer, buffer.Length, 0);
            }
            catch (Exception e)
            {
                // The exception is printed to the console and rethrown unchanged; the finally
                // below still closes the descriptor.
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                ddBoostConnector.CloseFile(fd);
            }
        }

        public void WriteFileToDdBoost(string srcFileName, string dstFileName, DdBoostConnector ddBoostConnector,
            bool overwrite = true)
        {
            /**
             * srcFileName - windows path;
             * dstFileName - unix path;
             *
             * **/
            if (overwrite)
            {
                TryDeleteFile(dstFileName, ddBoostConnector);
            }
            //Create all recursive directories if need
            CreatePathForNewFile(dstFileName, ddBoostConnector);
            // This uses the same creation value as WriteStringToDdBoost; the finally closes the
            // descriptor even if opening the local source file fails.
            int fd = ddBoostConnector.CreateFile(dstFileName, 6 * 8 * 8 + 4 * 8 + 4);
            try
            {
                byte[] buffer = new byte[_bufferSize];
                long offset = 0;
                using (FileStream fileStream = new FileStream(srcFileName, FileMode.Open, FileAccess.Read))
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    int readData;
                    // The write offset is the count of bytes read so far.
                    while ((readData = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each chunk lands right after the previous one: with a 512 KiB buffer and
                        // a 1,200,000-byte file, writes happen at 0, 524288 and 1048576, and the
                        // last one is 151,424 bytes.
                        ddBoostConnector.WriteToFile(fd, buffer, readData, offset);
                        offset += readData;
                    }
                }
            }
            finally
            {
                ddBoostConnector.CloseFile(fd);
            }
        }

        /// <summary>
        /// This is a static pass-through for callers that manage their own descriptor and offsets;
        /// both ulong values are cast to long, so they must stay at or below long.MaxValue to keep
        /// their value.
        /// </summary>
        public static void WriteBufferToDdBoost(byte[] buffer, ulong byteLength, ulong offset, int file,
            DdBoostConnector ddBoostConnector)
        {
            ddBoostConnector.WriteToFile(file, buffer, (long)byteLength, (long)offset);
        }

        /// <summary>
        /// Recursively creates all directories of the file path
        /// </summary>
        private static void CreatePathForNewFile(string fullFilePath, DdBoostConnector ddBoostConnector)
        {
            string splittableString = DdPath.GetUnixPath(fullFilePath);
            //starts with "/"
            string preparedPath =
                splittableString.StartsWith(DdPath.DirSeparator) ? DdPath.DirSeparator : string.Empty;

            // The last part is the file name, so only the folders before it are created.
            string folderPath = splittableString.Substring(0, splittableString.LastIndexOf(DdPath.DirSeparator, StringComparison.Ordinal) + 1);
            // For the Unix path "/a/b/f.json" the folder part is "/a/b/", so MkDir is called on
            // "/a/" and then "/a/b/"; a path with no separator gives an empty folder part and
            // creates nothing.
            foreach (string pathPart in folderPath.Split(new[] { DdPath.DirSeparator },
                StringSplitOptions.RemoveEmptyEntries))
            {
                preparedPath += pathPart + DdPath.DirSeparator;
                try
                {
                    // Each level is created with 755 written in octal (7*64 + 5*8 + 5 = 493
                    // decimal); a failure is only logged, so deeper levels are still tried.
                    ddBoostConnector.MkDir(preparedPath, 7 * 8 * 8 + 5 * 8 + 5);
                }
                catch
                {
                    HyperVAgent.Logging.NLogger.logger.Debug("Cannot create directory {path}", preparedPath);
                }
            }
        }

        public static void TryDeleteFile(string dstFileName, DdBoostConnector ddBoostConnector)
        {
            try
            {
                // Only DdBoostApiException is treated as the file being absent; any other
                // exception from DeleteFile reaches the caller.
                ddBoostConnector.DeleteFile(dstFileName);
                HyperVAgent.Logging.NLogger.logger.Debug("Remove file {dstFileName}", dstFileName);
            }
            catch (DdBoostApiException){
                HyperVAgent.Logging.NLogger.logger.Debug("File not exists {dstFileName}", dstFileName);
            }
        }
    }
}
