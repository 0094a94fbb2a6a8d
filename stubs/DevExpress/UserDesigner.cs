// Stand-in for DevExpress.XtraReports.UserDesigner (XtraReports.v*.Extensions.dll): the state of a
// report open in the designer. The designer itself is not here.
namespace DevExpress.XtraReports.UserDesigner
{
    public enum ReportState
    {
        None,
        Changed,
        Saved
    }
}
