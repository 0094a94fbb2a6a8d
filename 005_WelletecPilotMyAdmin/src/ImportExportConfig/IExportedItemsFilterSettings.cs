/*
 * Contract for getting and setting an ExportedItemsFilterSettings value through
 * ExportDisabledItems.
 */
namespace Welletec.Pilot.MyAdmin.ImportExportConfig
{
    public interface IExportedItemsFilterSettings
    {
        ExportedItemsFilterSettings ExportDisabledItems { get; set; }
    }
}
