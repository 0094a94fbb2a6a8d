// Stand-in for the renameat2(2) flags that Tmds.Fuse's callers read from LibC (Tmds.Fuse is served
// by no registry, and Tmds.LibC 0.5.0 lacks these two): the flags argument of the rename callback.
using Tmds.Linux;

namespace Tmds.Fuse
{
    public static class LibCExtensions
    {
        extension(LibC)
        {
            public static int RENAME_NOREPLACE => 1;
            public static int RENAME_EXCHANGE => 2;
        }
    }
}
