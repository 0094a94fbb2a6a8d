/*
 * Fixed st_mode values that combine the POSIX directory or regular-file type flag with a
 * permission value, in read-only and writable variants.
 */
using Tmds.Linux;

namespace Welletec.Pilot.VirtualFileSystem.Fuse;

internal class FuseConst
{
    public static mode_t ST_MODE_DIRECTORY_READONLY = LibC.S_IFDIR | (mode_t)320;
    public static mode_t ST_MODE_DIRECTORY_WRITABLE = LibC.S_IFDIR | (mode_t)448;
    public static mode_t ST_MODE_FILE_READONLY = LibC.S_IFREG | (mode_t)256;
    public static mode_t ST_MODE_FILE_WRITABLE = LibC.S_IFREG | (mode_t)384;
}
