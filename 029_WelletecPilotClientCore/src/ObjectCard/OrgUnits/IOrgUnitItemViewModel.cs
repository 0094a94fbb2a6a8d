namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits
{
    /// <summary>
    /// A position picked in a selector dialog, handed back to the org-unit list that opened it.
    /// </summary>
    public interface IOrgUnitItemViewModel
    {
        int PositionId { get; }
    }
}
