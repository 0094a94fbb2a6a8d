namespace Welletec.Pilot.BimUtils
{
    [System.Flags]
    public enum IfcNodeState
    {
        Undefined = 0,
        Regular = Undefined,
        Added = 1,
        Removed = 2,
        /// <summary>
        /// Equals Added | Removed (3), so HasFlag(Added) or HasFlag(Removed) is also true for this
        /// value.
        /// </summary>
        AttributesModified = Added + Removed,
        AttributesQuantitiesModified = 4,
        PlacementModified = 8,
        /// <summary>
        /// Value 11 contains the Added and Removed bits, so it also matches AttributesModified with
        /// HasFlag.
        /// </summary>
        PlacementAndAttributesModified = Added + Removed + PlacementModified,
        PlacementAndAttributesQuantitiesModified = PlacementModified + 4,
        /// <summary>
        /// The element's remarks or relations changed (the viewer's version comparison counts them
        /// as attribute changes only); IfcNodeChangeAnalyzer gives neither.
        /// </summary>
        RemarksChanged = 16,
        RelationsChanged = 32
    }
}
