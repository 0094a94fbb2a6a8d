// Stand-in for Tmds.Fuse.FuseFileInfo (Tmds.Fuse is served by no registry): the managed copy of
// libfuse3's struct fuse_file_info that IFuseFileSystem methods get by ref. The native callback
// copies flags and fh in, and copies fh (the handle the file system chose in Open, Create or
// OpenDir) back into the native struct after the call.
namespace Tmds.Fuse
{
    public struct FuseFileInfo
    {
        // The open(2) flags (O_RDONLY, O_WRONLY, O_RDWR, O_TRUNC, ...).
        public int flags;

        // The file handle: set by Open/Create/OpenDir, handed back in every later call on that file.
        public ulong fh;

        internal unsafe FuseFileInfo(fuse_file_info* fi)
        {
            flags = fi->flags;
            fh = fi->fh;
        }

        internal unsafe void CopyTo(fuse_file_info* fi)
        {
            fi->fh = fh;
        }
    }
}
