namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Relation = 0 is the default. Declaration order fixes the values.
    /// </summary>
    public enum ChatRelationType
    {
        Relation,
        Attach
    }
}
