/*
 * Notified after a report document has been built for new parameters.
 */
namespace Welletec.Pilot.Pilot.Reports.Preview
{
    public interface IReportPreview
    {
        void OnReportForParamsCreated();
    }
}
