/*
 * Holds the fixed relation names used for BIM links: the two sides of a search-set pair,
 * model-check applicability and requirement, and style.
 */
namespace Welletec.Pilot.BimUtils
{
    public static class BimSystemRelationNames
    {
        public const string BIM_LEFT_SEARCH_SET_RELATIONS = "bimRelationA";
        public const string BIM_RIGHT_SEARCH_SET_RELATIONS = "bimRelationB";
        public const string BIM_APLICABILITY_RELATION = "bimMCApplicability";
        public const string BIM_REQUIREMENT_RELATION = "bimMCRequirement";
        public const string BIM_STYLE_RELATION = "bimStyleRelation";
    }
}
