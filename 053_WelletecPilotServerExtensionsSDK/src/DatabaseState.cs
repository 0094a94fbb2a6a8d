/*
 * Database states: Unknown through Broken are 0 to 3, then values 4 and 5 are skipped before 6 to
 * 8.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public enum DatabaseState
    {
        Unknown,
        Launched,
        Stopped,
        Broken,
        Updating = 6,
        Indexing = 7,
        Initializing = 8
    }
}
