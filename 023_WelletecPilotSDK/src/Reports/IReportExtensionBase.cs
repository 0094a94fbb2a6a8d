using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Reports
{
    /// <summary>
    /// What the client asks of every report extension, whichever report contract it exports; the
    /// one with the highest Priority is asked first.
    /// </summary>
    public interface IReportExtensionBase
    {
        int Priority { get; }
        bool CanOpenReportObject(IDataObject reportObject);
        string GetReportTemplateFilePath();
        string RestoreReportSourceTypeNames(string filePath);
        bool CanImportReportTemplateFromFile(string filePath);
        IEnumerable<string> GetSupportedFileOpenDialogFilters();
    }
}
