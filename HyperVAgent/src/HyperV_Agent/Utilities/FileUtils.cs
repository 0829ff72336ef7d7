/*
 * File helpers: a delete that reports success by checking that the file is gone, and full-path
 * normalization.
 */
using HyperVAgent.Logging;
using System;
using System.IO;

namespace HyperV_Agent.Utilities
{
    public class FileUtils
    {
        public static bool TryDeleteFile(string fileName)
        {
            // A file that is already absent counts as deleted; a failed delete is logged instead
            // of thrown, and the result comes from checking existence again.
            if (!File.Exists(fileName)) return true;
            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                NLogger.logger.Error($"Cannot delete file {fileName} {e}");
            }

            return !File.Exists(fileName);
        }

        public static string CheckPath(string path)
        {
            // IsNullOrEmpty here is the string extension, so whitespace-only paths are returned
            // unchanged.
            if(path.IsNullOrEmpty()) return path;
            path = new FileInfo(path).FullName;
            if (path.StartsWith(".\\")) path = Directory.GetCurrentDirectory() + path.Substring(1);
            return path;
        }
    }
}
