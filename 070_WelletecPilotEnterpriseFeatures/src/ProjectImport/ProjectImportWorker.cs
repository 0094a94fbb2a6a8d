/*
 * Runs one project import on a background task. RunAsync builds an XmlObjectImporter over the
 * shared context, loaded-objects manager, report and file importer, then awaits the import of the
 * given root node under the given parent. It applies the resulting modifier only if cancellation
 * was not requested and the modifier holds changes. The worker passes itself to the importer as
 * its process listener, so per-element and exception callbacks come out as the
 * OnNextElementStarted and OnExceptionOccured events. ProjectImporter calls SetLoadedObjects
 * before RunAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public class ProjectImportWorker : IProjectImportWorker, IImportProcessListener
    {
        #region Implementation of IProjectImportWorker

        /// <summary>
        /// Raised for each element the importer reports starting; ProjectImporter uses it to
        /// advance its progress bar.
        /// </summary>
        public EventHandler OnNextElementStarted { get; set; }
        /// <summary>
        /// ProjectImporter's handler records the exception, cancels the shared token and passes it
        /// to its exception listener.
        /// </summary>
        public EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }

        private readonly IContextWrapper _ctx;
        private readonly IXpsFileContentProvider _xpsFileContentProvider;
        private readonly IProjectionsRepository _repository;
        private readonly IXpsImportManager _importerManager;
        private readonly IDialogService _dialog;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// The same report instance is filled during the import and returned from RunAsync.
        /// </summary>
        private readonly ImportReport _importReport;
        /// <summary>
        /// Taken from each RunAsync call rather than from the constructor.
        /// </summary>
        private IXpsEqualityResolver _resolver;
        private readonly ILoadedObjectsManager _loadedObjectsManager;
        private readonly IFileImporter _fileImporter;

        public ProjectImportWorker(IContextWrapper ctx, IXpsFileContentProvider xpsFileContentProvider,
            IXpsImportManager importerManager, IDialogService dialog, ImportReport importReport, IFileImporter fileImporter, ILoadedObjectsManager loadedObjectsManager)
        {
            _ctx = ctx;
            _loadedObjectsManager = loadedObjectsManager;
            _xpsFileContentProvider = xpsFileContentProvider;
            _fileImporter = fileImporter;
            _repository = _ctx.GetRepository();
            _dispatcher = dialog.UiThreadDispatcher;
            _importerManager = importerManager;
            _dialog = dialog;
            _importReport = importReport;
        }

        public void ExceptionOccured(Exception ex)
        {
            // Wraps the exception in ExceptionEventArgs and invokes the subscribed handler
            // directly.
            OnExceptionOccured(this, new ExceptionEventArgs { Exception = ex });
        }

        public Task<ImportReport> RunAsync(XmlNode root, Guid parentGuid, Dictionary<Guid, XmlNode> ids, INType parentType, 
            CancellationTokenSource cancellationTokenSource, IXpsEqualityResolver resolver, IConnectionListener connectionListener)
        {
            // The whole import, including applying changes, runs on the thread pool rather than
            // the calling thread.
            return Task.Run(async delegate
            {
                _resolver = resolver;
                var importer = new XmlObjectImporter(_ctx, connectionListener, this, _loadedObjectsManager, _dialog, ids, 
                    _importerManager, _importReport, _resolver, _xpsFileContentProvider, _fileImporter, new FileStorageProvider(_ctx.GetFileStorage()));
                var modifier = await importer.ImportObjectAsync(root, parentGuid, parentType, 1, cancellationTokenSource);

                // Checked after the import returns, so a cancelled import throws
                // OperationCanceledException and its collected changes are never applied.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                // Apply is skipped when the import produced no changes.
                if (modifier.AnyChanges())
                {
                    modifier.Apply();
                }

                return _importReport;
            });
        }

        public void SetLoadedObjects(List<IObject> loadedObjects)
        {
            _loadedObjectsManager.SetObjects(loadedObjects);
        }

        void IImportProcessListener.NextElementStarted()
        {
            this.OnNextElementStarted(this, EventArgs.Empty);
        }

        #endregion
    }
}
