/*
 * Byte counts in powers of 1024: KILOBYTE is 1024, MEGABYTE is 1024², and GIGABYTE is 1024³.
 */
namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    internal static class FileSizeConstants
    {
        public const long GIGABYTE = 1073741824;
        public const long MEGABYTE = 1048576;
        public const long KILOBYTE = 1024;
    }
}
