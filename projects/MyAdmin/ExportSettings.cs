using Welletec.Pilot.MyAdmin.ImportExportConfig;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The export filter setting for the run.
    /// </summary>
    class ExportSettings : IExportedItemsFilterSettings
    {
        public ExportedItemsFilterSettings ExportDisabledItems { get; set; }
    }
}
