/*
 * Declares a single parameterless callback, OnReportForParamsCreated, for report preview
 * implementers.
 */
namespace Welletec.Pilot.Pilot.Reports.Preview
{
    public interface IReportPreview
    {
        void OnReportForParamsCreated();
    }

}
