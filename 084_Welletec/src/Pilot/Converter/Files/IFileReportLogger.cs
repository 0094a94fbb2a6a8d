using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    /// <summary>
    /// The report of the files already sent to Pilot (get_files.csv): their checksums by PDM file
    /// id, and the log of each file sent now.
    /// </summary>
    internal interface IFileReportLogger
    {
        int FilesCount { get; }
        bool IsReportExists();
        Md5 GetMd5(int fileId);
        void WriteReportLog(int fileId, Guid pilotFileId);
    }
}
