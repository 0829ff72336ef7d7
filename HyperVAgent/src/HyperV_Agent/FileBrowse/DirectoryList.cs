/*
 * Lists one level only. With no path it returns the names of ready drives, such as "C:\".
 * Otherwise it returns the full paths of subfolders without the Hidden attribute, checked lazily
 * as callers enumerate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HyperV_Agent.FileBrowse
{
    public static class DirectoryList
    {
        public static IEnumerable<string> Get(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return DriveInfo.GetDrives()
                    .Where(d => d.IsReady)
                    .Select(d => d.Name);
            }

            return new DirectoryInfo(path)
                .GetDirectories()
                .Where(f => (File.GetAttributes(f.FullName) & FileAttributes.Hidden) == 0)
                .Select(d => d.FullName);
        }
    }
}
