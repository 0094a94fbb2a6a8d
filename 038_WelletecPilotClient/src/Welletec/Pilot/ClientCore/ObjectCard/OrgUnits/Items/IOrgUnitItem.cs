namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    /// <summary>
    /// A chosen position in an org-unit list, as the list manager hands its items out (the input
    /// entry is not one).
    /// </summary>
    public interface IOrgUnitItem : IOrgUnitItemBase
    {
    }
}
