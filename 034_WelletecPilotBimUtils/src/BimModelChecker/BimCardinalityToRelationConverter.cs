/*
 * Builds a relation name by joining a base name and the cardinality's enum name with a colon, e.g.
 * "base:<name>".
 */
namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public static class BimCardinalityToRelationConverter
    {
        public static string GetRelation(string baseName, BimCardinality bimCardinality)
        {
            return $"{baseName}:{bimCardinality}";
        }
    }
}
