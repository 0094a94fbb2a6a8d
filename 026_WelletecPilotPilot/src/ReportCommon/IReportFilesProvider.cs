using System.IO;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ReportCommon
{
    /// <summary>
    /// Opens a file of a Pilot object for a report being built; the caller disposes the stream.
    /// </summary>
    public interface IReportFilesProvider
    {
        Stream OpenFile(INFile file);
    }
}
