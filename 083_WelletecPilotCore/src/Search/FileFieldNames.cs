/*
 * Field-name constants for file content, creation and modification in search documents.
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
