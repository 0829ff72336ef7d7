using System;
using System.Threading.Tasks;
using System.IO;
using HyperVAgent.Logging;

namespace HyperV_Agent.FileTransfer
{
    /// <summary>
    /// Writes a buffer while leaving all-zero 512-byte chunks unwritten, so sparse disk layers do
    /// not allocate them. Each instance tracks its own output position, so copies on separate
    /// instances can run at the same time.
    /// </summary>
    public class SparseDisk
    {
        // Size of the buffer to be used for copy.
        private const int BufferSize = 512 * 1024;
        // Size of the sparse-area chunks to test.
        private const int SparseChunkSize = 512;
        // Extent OFFSET in the file.
        private long _extentOffset;

        public void ResetExtentOffset()
        {
            _extentOffset = 0;
        }

        private static bool IsAllZeros(byte[] buffer, int offset, int count)
        {
            for (var i = 0; i < count; ++i)
                if (buffer[offset + i] != 0)
                    return false;

            return true;
        }

        public async Task CopyToAsync(byte[] inBuffer, int length, Stream outputStream)
        {
            var copyBufferOffset = 0;

            // For example, with length 1536 and only the middle chunk all zero, bytes 0 to 511 are
            // written, the middle chunk is skipped, and then bytes 1024 to 1535 are written.
            for (var chunkOffset = 0; chunkOffset < length; chunkOffset += SparseChunkSize)
            {
                bool isAllZeros = IsAllZeros(inBuffer, chunkOffset, Math.Min(SparseChunkSize, length - chunkOffset));
                if (!isAllZeros)
                    continue;

                // We found a sparse chunk, so write the data we've seen up to this point
                if (copyBufferOffset < chunkOffset)
                {
                    outputStream.Position = _extentOffset + copyBufferOffset;
                    await outputStream.WriteAsync(inBuffer, copyBufferOffset, chunkOffset - copyBufferOffset);
                }

                // The next write starts just past the zero chunk. It can exceed length on a short
                // last chunk, and the final check below handles that.
                copyBufferOffset = chunkOffset + SparseChunkSize;
            }

            // Write whatever is left in the buffer, or the entire buffer if
            // no all-zero chunks were found.  In this case, not writing the
            // data would be a bug.
            if (copyBufferOffset < length)
            {
                outputStream.Position = _extentOffset + copyBufferOffset;
                await outputStream.WriteAsync(inBuffer, copyBufferOffset, length - copyBufferOffset);
            }
            // The position advances by the full length, including skipped zeros, so the next
            // buffer lands at the correct place.
            _extentOffset += length;
        }

        public async Task CopyToAsync(Stream inStream, Stream outputStream)
        {
            var inBuffer = new byte[BufferSize];

            ResetExtentOffset();

            int length;
            while ((length = await inStream.ReadAsync(inBuffer, 0, inBuffer.Length)) > 0)
            {
                // A stream may return fewer bytes than asked; the buffer is filled so that its
                // chunks stay aligned with the disk's 512-byte sectors.
                int read;
                while (length < inBuffer.Length && (read = await inStream.ReadAsync(inBuffer, length, inBuffer.Length - length)) > 0)
                    length += read;
                await CopyToAsync(inBuffer, length, outputStream);
            }
        }
    }
}
