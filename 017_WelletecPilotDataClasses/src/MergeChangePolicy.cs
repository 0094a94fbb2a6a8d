namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Deny = 0, so the default value denies.
    /// </summary>
    public enum MergeChangePolicy
    {
        Deny = 0,
        Allow = 1,
    }
}
