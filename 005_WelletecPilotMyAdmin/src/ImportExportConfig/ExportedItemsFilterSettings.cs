namespace Welletec.Pilot.MyAdmin.ImportExportConfig
{
    /// <summary>
    /// How a configuration export treats disabled items; kept in MyAdmin's settings.
    /// </summary>
    public enum ExportedItemsFilterSettings
    {
    }
}
