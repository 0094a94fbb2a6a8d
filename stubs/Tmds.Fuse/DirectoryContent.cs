// Stand-in for Tmds.Fuse.DirectoryContent (Tmds.Fuse is served by no registry): the entries
// IFuseFileSystem.ReadDir lists, handed straight to libfuse3's fuse_fill_dir_t filler of the
// running readdir call (offset 0: libfuse collects the whole listing itself).
using System;
using System.Text;
using Tmds.Linux;

namespace Tmds.Fuse
{
    public sealed unsafe class DirectoryContent
    {
        private readonly void* _buffer;
        private readonly delegate* unmanaged<void*, byte*, stat*, long, int, int> _filler;

        internal DirectoryContent(void* buffer, IntPtr filler)
        {
            _buffer = buffer;
            _filler = (delegate* unmanaged<void*, byte*, stat*, long, int, int>)filler;
        }

        public void AddEntry(string name)
        {
            var length = Encoding.UTF8.GetByteCount(name);
            var bytes = length < 512 ? stackalloc byte[length + 1] : new byte[length + 1];
            Encoding.UTF8.GetBytes(name, bytes);
            bytes[length] = 0;
            fixed (byte* p = bytes)
            {
                // With offset 0 the filler only fails when libfuse runs out of memory; it then
                // records the error itself and readdir returns it to the kernel.
                _filler(_buffer, p, null, 0, 0);
            }
        }
    }
}
