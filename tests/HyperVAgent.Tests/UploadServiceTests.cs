/*
 * Tests UploadService and VirtualDiskWriter on real VHD files created with DiscUtils in a
 * temporary folder. A four-block image has data only in its first and last 2 MiB blocks; it is
 * Snappy-compressed and uploaded. The disk must then read back byte for byte, and a dynamic disk
 * may grow by only the two data blocks, which shows that all-zero blocks are skipped. Other tests
 * run two uploads in parallel, write through the writer in half-block chunks, and unpack a
 * configuration zip from multipart content while refusing entries that point outside the
 * destination.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DiscUtils;
using DiscUtils.Setup;
using DiscUtils.Streams;
using HyperV_Agent.FileTransfer;
using Snappier;
using Xunit;

namespace HyperVAgent.Tests
{
    public class UploadServiceTests : IDisposable
    {
        private const int BlockSize = 2 * 1024 * 1024; // a dynamic VHD allocates 2 MiB blocks
        /// <summary>
        /// The capacity is 8 MiB, or four blocks, small enough to hold in a byte array and to cast
        /// lengths to int.
        /// </summary>
        private const long Capacity = 4L * BlockSize;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N"));

        public UploadServiceTests()
        {
            // As Startup does, so that VirtualDisk.OpenDisk knows the VHD format.
            SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Data in the first and last blocks, a zero run between, and a short zero run inside the
        /// first block.
        /// </summary>
        private static byte[] Image()
        {
            var image = new byte[Capacity];
            // The fixed seed 7 gives the same image on every run.
            new Random(7).NextBytes(image);
            // Clears from offset 2 MiB for 8 − 4 = 4 MiB, which empties blocks 1 and 2 and leaves
            // random data only in blocks 0 and 3.
            Array.Clear(image, BlockSize, (int)Capacity - 2 * BlockSize);
            // Adds a 1536-byte zero run at offset 4096 inside block 0. It is shorter than a block,
            // so block 0 must still be allocated and these zeros read back.
            Array.Clear(image, 4096, 1536);
            return image;
        }

        private string CreateDisk(bool dynamic, string name = null)
        {
            var path = Path.Combine(_dir, name ?? (dynamic ? "dynamic.vhd" : "fixed.vhd"));
            // Ownership.None leaves the FileStream to its own using. The empty body only lets the
            // Disk and then the stream be disposed, which finishes the new file before it is
            // reopened.
            using (var stream = File.Create(path))
            using (dynamic ? DiscUtils.Vhd.Disk.InitializeDynamic(stream, Ownership.None, Capacity)
                   : DiscUtils.Vhd.Disk.InitializeFixed(stream, Ownership.None, Capacity))
            {
            }
            return path;
        }

        private static StreamContent Compressed(byte[] data)
        {
            var compressed = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the Snappy stream is disposed and has
            // written its last data.
            using (var snappy = new SnappyStream(compressed, CompressionMode.Compress, leaveOpen: true))
                snappy.Write(data, 0, data.Length);
            // Rewinds the stream so that StreamContent reads from the start.
            compressed.Position = 0;
            return new StreamContent(compressed);
        }

        private static byte[] ReadDisk(string path)
        {
            using (var disk = VirtualDisk.OpenDisk(path, FileAccess.Read))
            {
                var content = new byte[disk.Capacity];
                disk.Content.Position = 0;
                var read = 0;
                // Read may return fewer bytes than asked for, so the loop repeats until the whole
                // capacity is filled.
                while (read < content.Length)
                    read += disk.Content.Read(content, read, content.Length - read);
                return content;
            }
        }

        [Fact]
        public async Task UploadFull_SkipsZeroRunsOnADynamicDiskAndCopiesAFixedOne()
        {
            var image = Image();

            var dynamicPath = CreateDisk(dynamic: true);
            // The size of the empty disk is taken here so that the growth can be measured after
            // the upload.
            var emptyLength = new FileInfo(dynamicPath).Length;
            await UploadService.UploadFull(dynamicPath, Compressed(image));
            Assert.Equal(image, ReadDisk(dynamicPath));
            // Only the two blocks holding data are allocated (each with its sector bitmap).
            Assert.InRange(new FileInfo(dynamicPath).Length - emptyLength, 2L * BlockSize, 2L * BlockSize + 8192);

            var fixedPath = CreateDisk(dynamic: false);
            await UploadService.UploadFull(fixedPath, Compressed(image));
            Assert.Equal(image, ReadDisk(fixedPath));
        }

        [Fact]
        public async Task UploadFull_KeepsTwoSparseUploadsAtTheirOwnPositions()
        {
            var first = Image();
            // The reversed image still has data only in blocks 0 and 3, but with different bytes.
            // A mix-up between the parallel uploads would therefore show when the disks are
            // compared.
            var second = Enumerable.Reverse(Image()).ToArray();
            var firstPath = CreateDisk(dynamic: true);
            var secondPath = CreateDisk(dynamic: true, "second.vhd");

            // Task.Run starts both uploads on pool threads at the same time, to catch any state
            // that the calls share.
            await Task.WhenAll(Task.Run(() => UploadService.UploadFull(firstPath, Compressed(first))),
                Task.Run(() => UploadService.UploadFull(secondPath, Compressed(second))));

            Assert.Equal(first, ReadDisk(firstPath));
            Assert.Equal(second, ReadDisk(secondPath));
        }

        [Fact]
        public void VirtualDiskWriter_WritesSparseChunksOneAfterAnother()
        {
            var image = Image();
            var path = CreateDisk(dynamic: true);
            var emptyLength = new FileInfo(path).Length;
            using (var disk = VirtualDisk.OpenDisk(path, FileAccess.ReadWrite))
            {
                var writer = new VirtualDiskWriter(disk);
                foreach (var chunk in Enumerable.Range(0, 8))
                {
                    // Chunk i covers bytes i MiB up to (i+1) MiB. The eight half-block chunks span
                    // the four blocks, so chunks 2 to 5 are all zero and must not allocate blocks.
                    var buffer = image.Skip(chunk * BlockSize / 2).Take(BlockSize / 2).ToArray();
                    writer.Write(buffer, 0, buffer.Length);
                }
            }
            Assert.Equal(image, ReadDisk(path));
            // The same growth allowance as for a full upload: two blocks plus room for their
            // sector bitmaps.
            Assert.InRange(new FileInfo(path).Length - emptyLength, 2L * BlockSize, 2L * BlockSize + 8192);
        }

        private static StreamContent Multipart(params (string Name, string Text)[] entries)
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
                foreach (var (name, text) in entries)
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(text);
            var form = new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "fileToUpload", "config.zip" } };
            // Serializes the form to a plain stream and copies its multipart content type,
            // boundary included, so UploadConfiguration gets what a client would send.
            var content = new StreamContent(form.ReadAsStreamAsync().Result);
            content.Headers.ContentType = form.Headers.ContentType;
            return content;
        }

        [Fact]
        public async Task UploadConfiguration_ExtractsAndRenamesTheZipInsideTheDestinationOnly()
        {
            var destination = Path.Combine(_dir, "vm");
            Directory.CreateDirectory(destination);
            // A stale .vmcx is already in the folder and must not survive; only the renamed
            // entries may remain.
            File.WriteAllText(Path.Combine(destination, "old.vmcx"), "stale");

            await UploadService.UploadConfiguration(destination,
                Multipart(("old.vmcx", "config"), ("old.vmgs", "guest state")), "restored");

            // Entries keep their extensions and take the new base name, so old.vmcx becomes
            // restored.vmcx.
            Assert.Equal(new[] { "restored.vmcx", "restored.vmgs" },
                Directory.GetFiles(destination).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("config", File.ReadAllText(Path.Combine(destination, "restored.vmcx")));

            var outside = Path.Combine(_dir, "outside");
            Directory.CreateDirectory(outside);
            // The entry ../escaped.txt resolves outside the destination. The upload throws
            // IOException, and the asserts after it show that not even the harmless inside.txt was
            // written.
            await Assert.ThrowsAsync<IOException>(() => UploadService.UploadConfiguration(outside,
                Multipart(("inside.txt", "a"), ("../escaped.txt", "b")), "x"));
            Assert.Empty(Directory.GetFiles(outside));
            Assert.False(File.Exists(Path.Combine(_dir, "escaped.txt")));
        }
    }
}
