using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportExtension
    {
        int Priority { get; }
        bool CanOpenReportObject(IDataObject reportObject);
        IReportContent GetReportPreview(IDataObject reportNode, Guid? reportVersionFileId);
        string SuggestReportFileName();
        string GetReportTemplateFilePath();
        string RestoreReportSourceTypeNames(string filePath);
        bool CanImportReportTemplateFromFile(string filePath);
        IEnumerable<string> GetSupportedFileOpenDialogFilters();
    }
}
