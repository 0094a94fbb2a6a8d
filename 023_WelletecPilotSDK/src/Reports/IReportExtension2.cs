using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportExtension2
    {
        int Priority { get; }
        string[] GetSupportedFileExtensions();
        bool CanOpenReportObject(IDataObject reportObject);
        IReportContent2 GetReportPreview(IReportPreviewParameters previewParameters);
        string GetReportTemplateFilePath();
        string RestoreReportSourceTypeNames(string filePath);
        bool CanImportReportTemplateFromFile(string filePath);
        IEnumerable<string> GetSupportedFileOpenDialogFilters();
    }
}
