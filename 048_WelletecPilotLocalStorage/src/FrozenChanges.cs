namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// A snapshot of a file's pending changes taken by IFileChanges.FreezeChanges and handed back to
    /// DeleteFrozenChanges; callers only pass it along.
    /// </summary>
    public class FrozenChanges
    {
    }
}
