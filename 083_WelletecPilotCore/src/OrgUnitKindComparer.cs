namespace Welletec.Pilot.Core
{
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// Orders organisation units by kind, in the order the kinds are declared: departments, then
    /// positions, then groups.
    /// </summary>
    public static class OrgUnitKindComparer
    {
        public static int Compare(OrgUnitKind x, OrgUnitKind y)
        {
            return ((byte)x).CompareTo((byte)y);
        }
    }
}
