/*
 * Declares a service that gets report content for a report node, with an optional version file id.
 */
using System;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client
{
    public interface IReportPreviewService
    {
        IReportContent GetReportPreview(IObjectNodeViewModel reportNode);
        IReportContent GetReportPreview(IObjectNodeViewModel reportNode, Guid? reportVersionFileId);
    }
}
