/*
 * Declares a worker that imports source files for an exported project object under a parent Guid,
 * with cancellation. It reports each next element and any exceptions through settable handlers;
 * loaded objects and the source directory are set separately.
 */
namespace Welletec.Pilot.Client.ProjectImport

{
    using ClientCore;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using static Welletec.Pilot.Client.ProjectImport.ProjectImportWorker;

    public interface ISourceFilesImportWorker
    {
        EventHandler OnNextElementStarted { get; set; }
        EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }
        void Run(Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportObject exportObject, Guid parentGuid, CancellationTokenSource cancellationTokenSource);
        void SetLoadedObjects(List<IObject> loadedObjects);
        void SetSourceDirectory(string directoryPath);
    }
}
