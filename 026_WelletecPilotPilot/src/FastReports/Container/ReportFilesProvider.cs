/*
 * Gives reports a readable stream for an INFile by blocking on the async load from the file load
 * operation factory.
 */
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ReportCommon;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class ReportFilesProvider : IReportFilesProvider
    {
        IFileLoadOperationFactory _fileLoadOperation;
        public ReportFilesProvider(IFileLoadOperationFactory fileLoadOperation)
        {
            _fileLoadOperation = fileLoadOperation;
        }

        public Stream OpenFile(INFile file)
        {
            // GetAwaiter().GetResult() blocks the caller until the load completes and rethrows the
            // original exception rather than an AggregateException.
            return _fileLoadOperation.LoadFileAsync(file).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
