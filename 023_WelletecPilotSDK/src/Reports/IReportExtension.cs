/*
 * Builds a report preview for a node and an optional file version, and suggests a file name.
 */
using System;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportExtension : IReportExtensionBase
    {
        IReportContent GetReportPreview(IDataObject reportNode, Guid? reportVersionFileId);
        string SuggestReportFileName();
    }
}
