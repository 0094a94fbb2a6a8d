namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Values are fixed explicitly, so persisted or bound numbers keep their meaning.
    /// </summary>
    public enum SignSaveMode
    {
        DoNotSave = 0,
        SaveAsSeparateFiles = 1,
        MergeIntoSingleFile = 2,
        // Named by the desktop client (038).
        WithAttachedGostSign = 3
    }
}
