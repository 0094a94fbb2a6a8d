/*
 * Report extension that takes its preview inputs as one parameters object and lists the file
 * extensions it supports.
 */
namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportExtension2 : IReportExtensionBase
    {
        string[] GetSupportedFileExtensions();
        IReportContent2 GetReportPreview(IReportPreviewParameters previewParameters);
    }
}
