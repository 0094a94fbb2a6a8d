/*
 * Picks a file processor for a given file and supplies a version checker.
 */
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal interface IFileProcessorFactory
    {
        IFileProcessor GetFileProcessor(INFile file);
        VersionChecker GetVersionChecker();
    }
}
