/*
 * An immutable holder of a single position id, set once at construction.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    public class OrgUnitItemInfo
    {
        public OrgUnitItemInfo(int positionId)
        {
            PositionId = positionId;
        }

        public int PositionId { get; }
    }
}
