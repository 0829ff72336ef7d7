/*
 * Manages Windows drive mappings of SMB shares by running PowerShell scripts through VmFacadeBase
 * and parsing their text output. Paths are compared after collapsing repeated backslashes and
 * dropping a trailing one, and drives are matched to a remote path by server name only. A mapped
 * drive counts as accessible when a randomly named file can be created on it; deleting that file
 * afterwards is best effort. UnMountSambaShare, CheckAccessToMountedShare and
 * GetInstantRestoreSharedDrives return early on empty input.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using HyperV_Agent.Utilities;
using HyperVAgent.Logging;
using NLog;

namespace HyperV_Agent.PowerShell.HyperV
{
    [SuppressMessage("ReSharper", "CommentTypo")]
    internal class SystemFacade : VmFacadeBase
    {
        /// <summary>
        /// This is Path.DirectorySeparatorChar as a string, the backslash on Windows, used to split
        /// and compare UNC paths.
        /// </summary>
        private static readonly String BackSlash = $"{Path.DirectorySeparatorChar}";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// If necessary this method invokes net use command on PowerShell 
        /// so path on an SMB/CIFS share is made available as a Windows drive
        /// </summary>
        /// <returns>Returns drive letter for remote path like "U:"</returns>
        public static string MountSambaShare(string remotePath, string userName, string password)
        {
            Logger.Debug("InstantRestore: MountSambaShare" + remotePath);
            var script = PowerShellScript.MountSambaShare(remotePath, userName, password);
            if (script == null) return string.Empty;
            var netUseResult =
                VmFacadeBase.VmInvokeScript(script, new MountSambaShareObfuscator());
            if (netUseResult == null) return string.Empty;
            // Only the first output object is parsed; output that is not a "Drive X: is now
            // connected to" message gives an empty string.
            var netUseResultText = netUseResult.FirstOrDefault()?.ToString();

            return netUseResultText.IsNullOrEmpty() ? string.Empty : ExtractDriveLetterFromNetUseResult(netUseResultText);
        }

        public static void UnMountSambaShare(string drive)
        {
            if (drive.IsNullOrEmpty()) return;
            // The drive is cut to its first two characters, so "U:\" and "U:" both unmount "U:".
            var driveLetter = GetDriveLetter(drive);
            var script = PowerShellScript.UnMountSambaShare(driveLetter);
            Logger.Debug("InstantRestore: UnMountSambaShare " + driveLetter + " " + script);
            VmFacadeBase.VmInvokeScript(script);
        }

        public static bool CheckAccessToMountedShare(string drive)
        {
            if (drive.IsNullOrEmpty()) return false;
            try
            {
                // Any exception while creating the file means no access; delete failures are only
                // logged inside TryCreateTmpFile and do not change the answer.
                TryCreateTmpFile(drive);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static IEnumerable<string> GetInstantRestoreSharedDrives(string remotePath)
        {
            var result = new List<String>();
            if (remotePath.IsNullOrEmpty()) return result;
            remotePath = RemoveDoubledSlashes(remotePath);
            var script = PowerShellScript.GetShares();
            var shareText = VmFacadeBase.VmInvokeScript(script);
            // An output line is kept only if ExtractPathsFromNetUseResult finds a drive letter
            // mapped to the same server as remotePath.
            result.AddRange(shareText.Select(s => s.ToString()).Select(s => ExtractPathsFromNetUseResult(s, remotePath)).Where(drive => !drive.IsNullOrEmpty()));
            return result;
        }

        private static string ExtractPathsFromNetUseResult(string strPath, string remotePath)
        {
            if (strPath.IsNullOrEmpty() || remotePath.IsNullOrEmpty()) return string.Empty;
            // For remotePath "\\srv\share" the normalized form is "\srv\share", its first segment
            // is "srv", and serverPath becomes "\srv".
            var remoteSplitPath = RemoveDoubledSlashes(remotePath).Split(new[] { BackSlash }, StringSplitOptions.RemoveEmptyEntries);
            if (remoteSplitPath.Length == 0) return string.Empty;
            var serverPath = BackSlash + remoteSplitPath[0];
            var netSplitPath = strPath.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            // A line is accepted only with exactly three space-separated tokens, as in "OK U:
            // \\srv\data". The third token must normalize to start with "\srv\", ignoring case,
            // and the second must be one letter and a colon, which is returned as "U:". Lines with
            // more tokens are rejected, and the share name is never compared.
            return netSplitPath.Length == 3 && netSplitPath[2].Contains(BackSlash) && RemoveDoubledSlashes(netSplitPath[2]).StartsWith(serverPath + BackSlash, StringComparison.InvariantCultureIgnoreCase) && Regex.IsMatch(netSplitPath[1], "^[A-Za-z][:]$") ? netSplitPath[1] : string.Empty;
        }

        private static string ExtractDriveLetterFromNetUseResult(string netUseResult)
        {
            // For "Drive U: is now connected to \\srv\share." the second token "U:" is returned;
            // any other wording yields an empty string.
            if (!netUseResult.StartsWith("Drive", StringComparison.InvariantCultureIgnoreCase) ||
                netUseResult.IndexOf("is now connected to", StringComparison.InvariantCultureIgnoreCase) == -1) return string.Empty;
            var split = netUseResult.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            return split.Length == 0 ? string.Empty : GetDriveLetter(split[1]);
        }

        private static string RemoveDoubledSlashes(string path)
        {
            // A path without any backslash becomes empty, which callers then treat as no match;
            // "\\srv\share\" becomes "\srv\share".
            if (path.IsNullOrEmpty() || !path.Contains(BackSlash)) return string.Empty;
            var doubledBackSlash = BackSlash + BackSlash;
            while (path.Contains(doubledBackSlash))
                path = path.Replace(doubledBackSlash, BackSlash);
            return path.EndsWith(BackSlash) ? path.Substring(0, path.Length - 1) : path;
        }

        private static string GetDriveLetter(string drive) =>
            drive.Length >= 2 ? drive.Substring(0, 2) : drive + Path.VolumeSeparatorChar;

        private static void TryCreateTmpFile(string drive)
        {
            // The random name keeps the probe from colliding with existing files on the share.
            var tmpFile = Path.Combine(drive, Path.GetRandomFileName());
            using (File.Create(tmpFile))
            {
            }
            try
            {
                File.Delete(tmpFile);
            }
            catch (Exception e)
            {
                Logger.Debug(e);
            }
        }
    }
}
