/*
 * Named states for the local cache cleaner, with None as the default value.
 */
namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    internal enum LocalCacheCleanerState
    {
        None,
        SearchingForFiles,
        CalculatingTotalSize,
        Cleaning
    }
}
