namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Values follow declaration order from None = 0, so reordering changes them.
    /// </summary>
    public enum AccessInheritance : byte
    {
        None,
        InheritUntilSecret,
        InheritWholeSubtree,
        // Named by the plug-in host (076).
        Inheritable
    }
}
