/*
 * Holds the SQL parameter placeholders that the index commands share, so each command text and its
 * bound parameter use identical names.
 */
namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex {
    public static class CommandParameters
    {
        public const string NAME = "@name";
        public const string CATEGORY = "@category";
        public const string ELEMENT_GUID = "@element_guid";
        public const string NAME_ID = "@name_id";
        public const string CATEGORY_ID = "@category_id";
        public const string ELEMENT_ID = "@element_id";
        public const string VALUE = "@value";
        public const string IS_EMPTY = "@is_empty";
    }
}
