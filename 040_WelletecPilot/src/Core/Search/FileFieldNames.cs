/*
 * Search field names for file content and dates; CREATED maps to "creation".
 */
namespace Welletec.Pilot.Core.Search
{
    public static class FileFieldNames
    {
        public const string CONTENT = "content";
        public const string CREATED = "creation";
        public const string MODIFIED = "modified";
    }
}
