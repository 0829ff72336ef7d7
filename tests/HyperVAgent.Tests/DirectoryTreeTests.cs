/*
 * Checks DirectoryTree.Get against a temporary tree with folders a/a1, b and .hidden, where
 * .hidden carries the Hidden attribute. Paths go in and come out as Base64 of their UTF-8 bytes. A
 * depth of 1 lists the children without their own children, and a folder that does not exist gives
 * an empty node of type Root.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HyperV_Agent.FileBrowse;
using Xunit;

namespace HyperVAgent.Tests
{
    public class DirectoryTreeTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tree-" + Guid.NewGuid().ToString("N"));

        public DirectoryTreeTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "a", "a1"));
            Directory.CreateDirectory(Path.Combine(_root, "b"));
            var hidden = Directory.CreateDirectory(Path.Combine(_root, ".hidden"));
            hidden.Attributes |= FileAttributes.Hidden;
        }

        public void Dispose() => Directory.Delete(_root, true);

        private static string Encode(string path) => Convert.ToBase64String(Encoding.UTF8.GetBytes(path));

        [Fact]
        public void Get_ListsTheSubfoldersOfAnEncodedRoot()
        {
            var tree = DirectoryTree.Get(Encode(_root));

            Assert.Equal(TreeNodeType.Dir, tree.Type);
            Assert.Equal(Encode(_root), tree.FullName);
            // Only a and b may appear, so the folder marked Hidden must be left out of the
            // listing.
            Assert.Equal(new[] { "a", "b" }, tree.Elements.Select(e => e.Name).OrderBy(n => n));
            var a = tree.Elements.Single(e => e.Name == "a");
            Assert.Equal(Encode(Path.Combine(_root, "a", "a1")), a.Elements.Single().FullName);

            var shallow = DirectoryTree.Get(Encode(_root), 1);
            Assert.Equal(2, shallow.Elements.Count);
            Assert.All(shallow.Elements, e => Assert.Empty(e.Elements));

            var missing = DirectoryTree.Get(Encode(Path.Combine(_root, "missing")));
            Assert.Equal(TreeNodeType.Root, missing.Type);
            Assert.Empty(missing.Elements);
        }
    }
}
