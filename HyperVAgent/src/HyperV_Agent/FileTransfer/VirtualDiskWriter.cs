using DiscUtils;
using System.Linq;

namespace HyperV_Agent.FileTransfer
{
    /// <summary>
    /// Picks sparse or plain writes once, when it is built. Its own SparseDisk starts at position
    /// 0, so writes must follow one another from disk offset 0.
    /// </summary>
    public class VirtualDiskWriter
    {
        private readonly SparseDisk _sparseDisk;
        private readonly VirtualDisk _virtualDisk;
        private readonly bool _canBeSparse;

        public VirtualDiskWriter(VirtualDisk virtualDisk)
        {
            _sparseDisk = new SparseDisk();
            _virtualDisk = virtualDisk;

            _canBeSparse = virtualDisk.Layers.All(layer => layer?.IsSparse ?? false) && virtualDisk.Layers.Any();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_canBeSparse)
            {
                // The sparse path ignores offset and always reads from the start of the buffer.
                _sparseDisk.CopyToAsync(buffer, count, _virtualDisk.Content).Wait();
            }
            else
            {
                _virtualDisk.Content.Write(buffer, offset, count);
            }
        }
    }
}
