/*
 * Archive storage kinds, each carrying a Description attribute string readable through reflection.
 */
using System.ComponentModel;

namespace Welletec.Pilot.DataClasses
{
    public enum FileArchiveTypeEnum
    {
        [Description("FileSystemFileArchiveType")]
        FileSystem,
        [Description("S3FileArchiveType")]
        S3,
    }
}
