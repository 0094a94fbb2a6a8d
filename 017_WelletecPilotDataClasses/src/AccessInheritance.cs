namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Values follow declaration order from None = 0, so reordering changes them.
    /// </summary>
    public enum AccessInheritance : byte
    {
        None,
        InheritUntilSecret,
        InheritWholeSubtree
    }
}
