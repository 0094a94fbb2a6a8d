namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Relation = 0 is the default. Declaration order fixes the values.
    /// </summary>
    public enum ChatRelationType
    {
        Relation,
        Attach,
        // Named by the desktop client (038).
        Any,
        Forwarded,
        CHAT_MEMBER
    }
}
