namespace Welletec.Pilot.SDK.Reports
{
    /// <summary>
    /// Report content of the first report contract; the client shows it where it shows an
    /// IReportContent2.
    /// </summary>
    public interface IReportContent : IReportContent2
    {
    }
}
