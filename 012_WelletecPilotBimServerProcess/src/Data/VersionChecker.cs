/*
 * Reports whether an object's file version exists: true only when the file's model part has an
 * actual snapshot containing a file whose Accessed equals the file's VersionTimestamp, and any
 * missing link gives false.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class VersionChecker
    {
        private readonly IFileSearcher _fileSearcher;
        public VersionChecker(IFileSearcher fileSearcher)
        {
            _fileSearcher = fileSearcher;
        }

        public bool VersionExists(INObject fileObject)
        {
            var file = _fileSearcher.GetFile(fileObject);
            if (file?.ModelPart?.ActualFileSnapshot != null && file.ModelPart.ActualFileSnapshot.Files.Any(f => f.Accessed == file.VersionTimestamp))
            {
                return true;
            }
            return false;
        }
    }
}
