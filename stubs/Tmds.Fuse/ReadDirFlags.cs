// Stand-in for Tmds.Fuse.ReadDirFlags (Tmds.Fuse is served by no registry): libfuse3's
// enum fuse_readdir_flags, handed to IFuseFileSystem.ReadDir as it comes.
using System;

namespace Tmds.Fuse
{
    [Flags]
    public enum ReadDirFlags
    {
        None = 0,
        // FUSE_READDIR_PLUS: the kernel asks for the attributes of each entry too (readdirplus).
        Plus = 1
    }
}
