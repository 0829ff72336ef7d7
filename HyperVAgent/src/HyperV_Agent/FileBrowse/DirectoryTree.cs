/*
 * Builds a JSON-ready tree of folders. With no root it returns the host name with its ready
 * drives. Otherwise it decodes a Base64 UTF-8 root path and walks subfolders depth-first with an
 * explicit stack, using DirectoryList for each level. Nodes keep their paths Base64-encoded and
 * get their depth through Add, which the walk uses to stop at maxDepth. A folder that cannot be
 * listed is logged and stays a leaf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NLog;

namespace HyperV_Agent.FileBrowse
{
    public enum TreeNodeType
    {
        Root,
        Host,
        Disk,
        Dir,
        File
    }

    public static class DirectoryTree
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const int Capacity = 1024;

        public static DirTreeNodeDTO Get(string root, int maxDepth = int.MaxValue)
        {
            if (string.IsNullOrEmpty(root))
            {
                return GetDiscDrives();
            }
            return GetDirTree(root, maxDepth);
        }

        private static DirTreeNodeDTO GetDirTree(string root, int maxDepth)
        {
            // root must be Base64 of the UTF-8 path; invalid Base64 makes Convert throw out of
            // Get. A path that does not exist gives an empty Root node.
            var dirName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(root));
            if (!Directory.Exists(dirName))
            {
                return new DirTreeNodeDTO(TreeNodeType.Root);
            }

            // Each popped node's path is compared with this case-insensitively. A match is not
            // expanded while other nodes are still on the stack. The root is popped with an empty
            // stack, so a root that is the Windows folder is still listed.
            var windowsDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // Disk when the path equals a drive name such as "C:\" in any case; "C:" without the
            // separator counts as Dir.
            var rootType = DriveInfo.GetDrives().Any(d => d.Name.Equals(dirName, StringComparison.InvariantCultureIgnoreCase)) ? TreeNodeType.Disk : TreeNodeType.Dir;
            var nodeTree = new DirTreeNodeDTO(rootType, dirName);
            // Only an initial capacity, since the stack grows as needed. Popping the last pushed
            // child first makes the walk depth-first.
            var stack = new Stack<DirTreeNodeDTO>(Capacity);
            stack.Push(nodeTree);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // The root has depth 0 and each Add adds 1. IsDeeperThan(maxDepth) is true at
                // depth >= maxDepth. So maxDepth 1 lists the root's children but not theirs, and
                // maxDepth 0 lists nothing below the root. Skipped nodes stay in the tree without
                // children.
                if (node.IsDeeperThan(maxDepth) || (stack.Count > 0 && node.GetDecodedFullName().Equals(windowsDirectoryPath, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }
                try
                {
                    foreach (var subDir in DirectoryList.Get(node.GetDecodedFullName()))
                    {
                        var subDirNode = new DirTreeNodeDTO(TreeNodeType.Dir, subDir);
                        node.Add(subDirNode);
                        stack.Push(subDirNode);
                    }
                }
                catch (Exception ex)
                {
                    // The node keeps any children added before the error, and the walk goes on
                    // with the rest of the stack.
                    Logger.Debug("Error. {}  {}", node.Name, ex);
                }
            }
            return nodeTree;
        }

        
        // When no path specified, return available disks
        private static DirTreeNodeDTO GetDiscDrives()
        {
            return new DirTreeNodeDTO(TreeNodeType.Host, Dns.GetHostName(),
                DriveInfo.GetDrives()
                    .Where(d => d.IsReady)
                    .Select(d => new DirTreeNodeDTO(TreeNodeType.Disk, d.Name))
                    .ToList()
            );
        }
    }


    public class DirTreeNodeDTO
    {
        private int currentDepth;

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public TreeNodeType Type { get; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fullName")]
        public string FullName { get; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "elements")]
        public List<DirTreeNodeDTO> Elements { get; }

        /// <summary>
        /// With the default fullName "", DirectoryInfo throws, so Name is empty. For a drive "C:\",
        /// Name is "C:\" itself. A passed dirs list is used as given, and its nodes keep depth 0.
        /// </summary>
        internal DirTreeNodeDTO(TreeNodeType type, string fullName = "", List<DirTreeNodeDTO> dirs = null)
        {
            this.Type = type;
            try
            {
                Name = new DirectoryInfo(fullName).Name;
            }
            catch
            {
                Name = string.Empty;
            }
            FullName = Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(fullName));
            Elements = dirs ?? new List<DirTreeNodeDTO>();
        }

        internal void Add(DirTreeNodeDTO node)
        {
            // This is the only place depth is set. Nodes handed to the constructor are not
            // counted.
            node.currentDepth = this.currentDepth + 1;
            Elements.Add(node);
        }

        internal bool IsDeeperThan(int depth)
        {
            return currentDepth > depth - 1;
        }

        internal string GetDecodedFullName()
        {
            return System.Text.UTF8Encoding.UTF8.GetString(Convert.FromBase64String(FullName));
        }
    }
}
