/*
 * Processes one file, starting either from its object or from change info. Both overloads take a
 * cancellation token, a progress listener, a path manager and a logger.
 */
using System.Threading;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal interface IFileProcessor
    {
        void ProcessFile(ProcessType processType, INObject fileObject, CancellationToken cancellationToken, IFileProcessorListener listener,
            IBimPathManager pathManager, ILog logger);
        /// <summary>
        /// Only the change-info overload also receives paths to the new and old IFC files.
        /// </summary>
        void ProcessFile(ProcessType processType, IFileChangeInfo fileChangeInfo, CancellationToken cancellationToken, IFileProcessorListener listener,
            IBimPathManager pathManager, string newIfcPath, string oldIfcPath, ILog logger);
    }
}
