/*
 * Holds the shared state and setup for project importers. The constructor takes the UI dispatcher
 * from the dialog service and the projections repository from the context. It creates one import
 * modifier, which is then handed to the delete-objects manager, so deletions and other import
 * changes are collected by the same modifier. A static helper turns the resolver's new signature
 * definitions into signature requests on files whose names look like XPS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    abstract class ObjectImporterBase
    {        
        protected readonly IContextThreadDispatcher _dispatcher;
        protected readonly IProjectionsRepository _repository;
        /// <summary>
        /// The timestamp is taken once, when the importer is constructed, so every change made with
        /// this reason carries the same time.
        /// </summary>
        protected readonly string _importReason = $"{Client.Properties.Resources.ImportingProject} [{DateTime.Now}]";
        protected ILoadedObjectsManager _loadedObjectsManager;
        protected IModifier _modifier;
        protected readonly IContextWrapper _ctx;
        protected readonly IImportDeleteManager _deleteObjectsManager;
        protected ImportReport _importReport;
        protected IXpsImportManager _importerManager;
        protected readonly IXpsFileContentProvider _xpsFileContentProvider;
        protected readonly IXpsEqualityResolver _resolver;
        protected readonly IFileImporter _fileImporter;
        protected ImportTypesHelper _typeHelper;
        protected CancellationTokenSource _cancellationTokenSource;        
        protected HashSet<Guid> _createdObjects;    

        protected ObjectImporterBase(IContextWrapper ctx,
            IDialogService dialog, 
            ILoadedObjectsManager loadedObjectsManager, 
            ImportReport importReport,
            IXpsImportManager importerManager, 
            IXpsFileContentProvider xpsFileContentProvider, 
            IXpsEqualityResolver resolver, 
            IFileImporter fileImporter,
            IFileStorageProvider fileStorage)
        {
            _importReport = importReport;
            _ctx = ctx;
            _dispatcher = dialog.UiThreadDispatcher;            
            _repository = ctx.GetRepository();
            _typeHelper = new ImportTypesHelper(ctx, dialog.UiThreadDispatcher);
            _loadedObjectsManager = loadedObjectsManager;
            // This must run before the delete manager is built below, which reads _modifier; in
            // the reverse order it would receive null.
            _modifier = _repository.NewImportModifier();
            _importerManager = importerManager;
            _xpsFileContentProvider = xpsFileContentProvider;
            _resolver = resolver;
            _fileImporter = fileImporter;
            // Starts empty for each importer instance.
            _createdObjects = new HashSet<Guid>();
            _deleteObjectsManager = new ImportDeleteObjectsManager(dialog, _modifier, _importReport, loadedObjectsManager, fileStorage);
        }

        protected static void ReplaceSignatureRequests(IObjectChangeBuilder builder, IXpsEqualityResolver resolver)
        {
            // A definition without a SpotId gets the type's default value as its Id. PositionId is
            // fixed at -1. A null Intent becomes an empty role, and a null signer becomes the
            // localized unknown-unit text.
            var requests = resolver.NewSignatureDefinitions.Select(sd => new DSignatureRequest
                {
                    Id = sd.SpotId.GetValueOrDefault(),
                    PositionId = -1,
                    Role = sd.Intent ?? string.Empty,
                    RequestedSigner = sd.RequestedSigner ?? Client.Properties.Resources.UnknownOrganisationUnit
                })
                .ToList();

            // The filter passes only files whose name satisfies IsXpsAlike.
            builder.SetSignatureRequests(f => f.Name.IsXpsAlike(), requests);
        }
    }
}
