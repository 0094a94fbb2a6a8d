/*
 * Holds the user-state identifiers that mark a collision issue as found or fixed.
 */
namespace Welletec.Pilot.BimUtils
{
    public static class BimSystemUserStates
    {
        public const string BIM_COLLISION_ISSUE_FIXED_STATE = "bim_issueFixed";

        public const string BIM_COLLISION_ISSUE_FOUND_STATE = "bim_issueFound";
    }
}
