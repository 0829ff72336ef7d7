/*
 * Makes a remote SMB share available as a local drive for instant restore and returns that drive.
 * Locally configured user, password and path first replace the caller's values, and a trailing
 * backslash is trimmed from the path. Next, drives already mapped to that share's server that fail
 * a write test are unmounted. The first remaining drive that passes the test is reused, and a new
 * mapping is created only when none does.
 */
using System;
using NLog;
using System.Linq;
using HyperV_Agent.PowerShell.HyperV;
using HyperV_Agent.Utilities;
using HyperVAgent.InstantRestore.Models;
using HyperVAgent.PowerShell.HyperV;

// ReSharper disable InconsistentNaming
namespace HyperV_Agent.InstantRestore
{
    /// <summary>
    /// InstantRestoreService class. Provided business logic for InstantRestore.
    /// </summary>
    public static class InstantRestoreService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// MountSmbDriveIfNeeded
        /// 1. Unmounts inaccessible shares
        /// 2. Returns Path if mounted
        /// 3. Else Mounts Path with defined credentials/path otherwise
        /// </summary>
        public static string MountSmbDriveIfNeeded(InstRestMountDto mountParams)
        {
            // The locally configured path is the one that gets mounted, so it is looked up too.
            UpdateSmbCredentialsToLocallyDefined(mountParams);
            // This must come after the override so that a configured path also loses its trailing
            // backslash, e.g. "\\srv\share\" becomes "\\srv\share".
            CheckParams(mountParams);
            // Dead mappings are removed before the lookup so they are not left behind when a new
            // mapping is made.
            UnmountOfflineSmbShares(mountParams.RemotePath);
            string drive = GetFirstMountedValidDrive(mountParams.RemotePath);

            return drive.IsNullOrEmpty() ? MountSmbShare(mountParams) : drive;
        }

        private static string MountSmbShare(InstRestMountDto mountParams)
        {
            // Locally configured values override the caller's credentials and path.
            UpdateSmbCredentialsToLocallyDefined(mountParams);
            // This returns the drive letter parsed from the net use output, or an empty string
            // when the script or its output is missing; a configured smb_path reaches this call
            // with any trailing backslash it has, because the override runs again here after
            // CheckParams.
            return SystemFacade.MountSambaShare(mountParams.RemotePath, mountParams.UserName, mountParams.Password);
        }

        private static void UnmountOfflineSmbShares(string remotePath)
        {
            var drives = SystemFacade.GetInstantRestoreSharedDrives(remotePath);
            // Each listed drive is tested once; the test creates and deletes a temporary file on
            // it, and any exception counts as offline.
            foreach (var drive in drives.Where(drive => !SystemFacade.CheckAccessToMountedShare(drive)))
            {
                SystemFacade.UnMountSambaShare(drive);
            }
        }

        private static string GetFirstMountedValidDrive(string remotePath)
        {
            // The drive list is fetched again here, after offline drives were unmounted;
            // FirstOrDefault yields null when no drive passes.
            var firstMountedDrive = SystemFacade.GetInstantRestoreSharedDrives(remotePath)
                .Where(SystemFacade.CheckAccessToMountedShare).FirstOrDefault();
            Logger.Debug("FirstMountedDrive " + firstMountedDrive);
            return firstMountedDrive;
        }

        private static void CheckParams(InstRestMountDto mountDto)
        {
            // Null input or an empty path is left untouched; only one trailing backslash is
            // removed.
            if (mountDto == null || mountDto.RemotePath.IsNullOrEmpty()) return;
            if (mountDto.RemotePath.EndsWith("\\"))
            {
                mountDto.RemotePath = mountDto.RemotePath.Substring(0, mountDto.RemotePath.Length - 1);
            }
        }

        private static void UpdateSmbCredentialsToLocallyDefined(InstRestMountDto mountParams)
        {
            if (mountParams == null) return;

            // Each of smb_user, smb_pass and smb_path replaces the DTO value only when it is set
            // and non-empty; otherwise the caller's value stays.
            var user = AppProperties.Get("smb_user");
            if (!string.IsNullOrEmpty(user))
            {
                mountParams.UserName = user;
            }

            var pass = AppProperties.Get("smb_pass");
            if (!string.IsNullOrEmpty(pass))
            {
                mountParams.Password = pass;
            }

            var path = AppProperties.Get("smb_path");
            if (!string.IsNullOrEmpty(path))
            {
                mountParams.RemotePath = path;
            }
        }
    }
}
