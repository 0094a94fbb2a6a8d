/*
 * Holds short type prefixes that tag attribute field names by value type; Add joins a prefix and a
 * name with a dot, so Add(INT32, "size") gives "i32.size".
 */
namespace Welletec.Pilot.Common.Search
{
    public static class AttributeFieldTypePrefixes
    {
        public const string TEXT = "t";
        public const string STRING = "s";
        public const string INT32 = "i32";
        public const string INT64 = "i64";
        public const string DOUBLE = "d";

        public static string Add(string prefix, string value)
        {
            return prefix + "." + value;
        }
    }
}
