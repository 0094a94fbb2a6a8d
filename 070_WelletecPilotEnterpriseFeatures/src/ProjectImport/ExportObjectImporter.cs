/*
 * Imports a tree of exported objects into the repository by recording creations, restores, new
 * snapshots, attributes, annotations and files on a shared modifier. The public entry that takes a
 * cancellation token source stores that source, registers the whole tree with the delete manager,
 * walks the tree recursively, and then starts the delete process before returning the modifier.
 * For each non-helper node, ImportActionFactory picks one action from whether the object is
 * already loaded, and a switch sends the node to creation, empty-document handling, XPS
 * comparison, plain file import or shortcut creation. XPS comparison runs in two steps: a file
 * load operation is started, and its Completed callback, CompareFile, later decides between a new
 * version and attribute, annotation, message and signature-definition updates. Errors raised
 * inside that callback go to the process listener instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Annotations;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.ContentControllers;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    /// <summary>
    /// Importer for export trees that reports progress and callback errors through an import
    /// process listener, on top of the shared state and helpers of ObjectImporterBase.
    /// </summary>
    internal class ExportObjectImporter : ObjectImporterBase
    {
        /// <summary>
        /// All dependencies except the process listener are passed on to the base class.
        /// </summary>
        public ExportObjectImporter(IContext ctx, IImportProcessListener processListener, ILoadedObjectsManager loadedObjectsManager, IDialogService dialog, IXpsImportManager importerManager, ImportReport importReport, IXpsEqualityResolver resolver, IXpsFileContentProvider xpsFileContentProvider, IFileImporter fileImporter)
            : base(ctx, dialog, loadedObjectsManager, importReport, importerManager, xpsFileContentProvider, resolver, fileImporter)
        {
            _processListener = processListener;
        }

        /// <summary>
        /// Gets one NextElementStarted call per processed node and per element reported by the
        /// source-file worker, and receives any exception caught in CompareFile.
        /// </summary>
        private readonly IImportProcessListener _processListener;

        public IModifier ImportObject(ExportObject expObj, Guid parentGuid, string parentTypeName, CancellationTokenSource cancellationTokenSource)
        {
            // Must be set before the recursive walk, because ProcessExportObject and AddEcmFiles
            // read this field for cancellation.
            _cancellationTokenSource = cancellationTokenSource;

            var filter = new ExportImportTypeFilter(() => _repository);
            _deleteObjectsManager.SetObject(expObj, filter);
            ImportObject(expObj, parentGuid, parentTypeName);
            
            // Runs only after every node has been visited, so all nodes are handled before the
            // delete process starts.
            _deleteObjectsManager.StartDeleteProcess(_cancellationTokenSource);
            return _modifier;
        }

        /// <summary>
        /// Recursive walk. A helper node is not imported itself: its children receive the helper's
        /// own parent id and parent type name, so for A → helper H → C, C is imported under A.Id
        /// with A.TypeName. A shortcut node is imported, but its children are not walked.
        /// </summary>
        public void ImportObject(ExportObject expObj, Guid parentGuid, string parentTypeName)
        {
            if (!expObj.IsHelperObject)
            {
                ProcessExportObject(expObj, parentGuid, parentTypeName);
            }

            var parID = expObj.IsHelperObject ? parentGuid : expObj.Id;

            if (expObj.IsShortCut)
                return;
            
            foreach (var child in expObj.Children)
            {
                ImportObject(child, parID, expObj.IsHelperObject ? parentTypeName : expObj.TypeName);
            }
        }

        /// <summary>
        /// Cancellation is checked once per non-helper node, so a cancelled import stops before the
        /// next node and leaves earlier changes on the modifier.
        /// </summary>
        private void ProcessExportObject(ExportObject exportObject, Guid parentId, string parentTypeName)
        {
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();

            _processListener.NextElementStarted();

            // Existence is read before the action is chosen, because the factory's decision
            // depends on it.
            var isExist = _loadedObjectsManager.IsObjectExists(exportObject.Id);

            var action = ImportActionFactory.GetAction(exportObject, _repository, isExist);

            // Earlier annotations are applied before the action switch, and TryToImportAnnotations
            // may already apply the modifier.
            if (exportObject.PreviousAnnotations.Count > 0)
            {
                TryToImportAnnotations(exportObject);
            }

            switch (action)
            {
                case ImportAction.Create:
                    Create(exportObject, parentId, parentTypeName);
                    break;
                case ImportAction.CreateEmpty:
                    ImportEmptyObject(exportObject, parentId);
                    break;
                case ImportAction.CompareXps:
                    StartCompareXps(exportObject);
                    break;
                case ImportAction.AnyFiles:
                    ImportNotXps(exportObject);
                    break;
                // A shortcut goes under the exported object's own ParentId when that object is
                // already loaded; otherwise it goes under the parent passed down by the walk.
                case ImportAction.Shortcut:
                    CreateShortCut(exportObject, _loadedObjectsManager.IsObjectExists(exportObject.ParentId)
                        ? exportObject.ParentId
                        : parentId);
                    break;
                default:
                    // Any ImportAction value without a case here stops the import with this
                    // exception.
                    throw new ArgumentOutOfRangeException();
            }

            // Files in EcmChildren are handled after the node's main action, whatever action that
            // was.
            if (exportObject.EcmChildren.Any())
            {
                AddEcmFiles(exportObject);
            }
        }

        private void AddEcmFiles(ExportObject exportObject)
        {
            // The worker's progress events are forwarded to the process listener, so the files it
            // imports count as import steps.
            var worker = new SourceFilesImportWorker(_ctx, _dispatcher, _fileImporter, _deleteObjectsManager)
            {
                OnNextElementStarted = OnNextElementStarted
            };

            worker.RunForEcmFiles(exportObject, _cancellationTokenSource, _importReport, _modifier,
                _loadedObjectsManager);

            // Removes the handler after the run so the worker does not keep a reference back to
            // this importer.
            worker.OnNextElementStarted -= OnNextElementStarted;
        }

        private void OnNextElementStarted(object sender, EventArgs e)
        {
            _processListener.NextElementStarted();
        }

        /// <summary>
        /// Downloads the current XPS body, hashes its content and imports only the stored
        /// annotation set whose XpsMd5 matches that hash, so annotations are applied only to the
        /// same content they were made on.
        /// </summary>
        private void TryToImportAnnotations(ExportObject exportObject)
        {
            var xpsDocObject = new XpsDocumentObject(_repository.GetObject(exportObject.Id), true);
            var body = new UpdatableXpsPartDownloader(xpsDocObject.DObject, _ctx.GetFileLoadOperationFactory(),
                    _repository, new GraphicElementContentFactory(_dispatcher), _dispatcher)
                .DownloadXpsBody(xpsDocObject.Files);

            // A null body means no XPS content could be loaded, and the method then changes
            // nothing.
            if (body != null)
            {
                // body is a factory, and each call opens a new stream, which this using block
                // disposes.
                using (var fs = body())
                {
                    var currentXpsMd5 = XpsEqualityResolver.GetXpsContentMd5(fs);
                    var annotations = exportObject.PreviousAnnotations.FirstOrDefault(a => a.XpsMd5.Equals(currentXpsMd5));
                    if (annotations != null && annotations.Annotations.Any())
                    {
                        AnnotationsModifier.ImportAnnotations(annotations.Annotations, xpsDocObject, _modifier.EditObject(exportObject.Id), _ctx);
                        // An object with no annotation files is reported as having annotations
                        // added; otherwise as changed.
                        if (AnnotationsBuilder.GetAnnotationFiles(xpsDocObject.Files).Count == 0)
                        {
                            AnnotationsAdded(exportObject);
                        }
                        else
                        {
                            AnnotationsChanged(exportObject);
                        }
                    }

                    if (annotations != null && annotations.Messages.Any())
                    {
                        AnnotationsModifier.SaveMessages(annotations.Messages, xpsDocObject, _modifier.EditObject(exportObject.Id), _ctx);
                        _importReport.AnnotationMessagesChanged(exportObject.Id, exportObject.ParentId,
                            exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                    }
                    
                    // Changes are applied here, right away, and not at the end of the import.
                    if (_modifier.AnyChanges())
                    {
                        _modifier.Apply();
                    }
                }
            }
        }

        private void AnnotationsAdded(ExportObject exportObject)
        {
            _importReport.AnnotationsAdded(exportObject.Id, exportObject.ParentId, exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
        }

        private void AnnotationsChanged(ExportObject exportObject)
        {
            _importReport.AnnotationsChanged(exportObject.Id, exportObject.ParentId,
                                exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
        }
        
        /// <summary>
        /// Does nothing when the object already exists. Otherwise the parent type must list the
        /// child type among its Children or be the same type, else an ImportException names both
        /// types.
        /// </summary>
        private void Create(ExportObject exportObject, Guid parentId, string parentTypeName)
        {
            var exportObjectType = _typeHelper.GetNType(exportObject.TypeName);

            if (!_loadedObjectsManager.IsObjectExists(exportObject.Id))
            {
                var parentType = _typeHelper.GetNType(parentTypeName);

                if (!parentType.Children.Contains(exportObjectType.Id) && parentType.Id != exportObjectType.Id)
                {
                    throw new ImportException(string.Format(LocalizationResources.TypeDoesntContainAnotherTypeErrorFormat, parentTypeName, exportObject.TypeName));
                }
                // A permanently deleted object with this id is restored instead of being created
                // again.
                AddNewObject(exportObject, parentId, exportObjectType, _loadedObjectsManager.IsObjectDeleted(exportObject.Id));
            }
        }

        /// <summary>
        /// Either restores or creates the object, reports it as created, sets all exported
        /// attributes, and imports the first supported document among FileNames; that path is null
        /// when there is none.
        /// </summary>
        private void AddNewObject(ExportObject exportObject, Guid parentGuid, INType type, bool isDeleted = false)
        {
            // Attribute values are converted with DValue.GetDValue here, unlike ImportEmptyObject,
            // which wraps raw values.
            var attrs = exportObject.Attributes.Select(a => new KeyValuePair<string, DValue>(a.Key, DValue.GetDValue(a.Value))).ToList();

            var objectChangeBuilder = isDeleted
                ? _modifier.RestorePermanentlyDeletedObject(exportObject.Id, parentGuid, type.Id)
                : _modifier.CreateObject(exportObject.Id, parentGuid, type);


            _importReport.ObjectCreated(exportObject.Id, parentGuid, exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
            
            objectChangeBuilder.SetAttributes(attrs);

            var localFilePath = exportObject.FileNames.FirstOrDefault(p => FileExtensionHelper.IsSupportedDocument(p));

            _fileImporter.ImportFile(exportObject.Id, localFilePath, _modifier);
        }

        /// <summary>
        /// Creates the shortcut under ShortCutId only when no loaded object has that id; the new
        /// shortcut stores the target's id as a string attribute.
        /// </summary>
        private void CreateShortCut(ExportObject exportObject, Guid parentId)
        {
            var type = _typeHelper.GetNType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");

            if (!_loadedObjectsManager.IsObjectExists(exportObject.ShortCutId))
            {
                var objectChangeBuilder = _loadedObjectsManager.IsObjectDeleted(exportObject.ShortCutId)
                ? _modifier.RestorePermanentlyDeletedObject(exportObject.ShortCutId, parentId, type.Id)
                : _modifier.CreateObject(exportObject.ShortCutId, parentId, type);


                _importReport.ObjectCreated(exportObject.ShortCutId, parentId, exportObject.DisplayName, type);
                objectChangeBuilder.SetAttribute(
                    "Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885",
                    exportObject.Id.ToString());
            }
        }

        /// <summary>
        /// Starts an asynchronous load of the object's current XPS file; the comparison itself runs
        /// in CompareFile once the load completes, possibly after this method has returned.
        /// </summary>
        private void StartCompareXps(ExportObject exportObject)
        {
            var currentObject = _repository.GetObject(exportObject.Id);
            // Reports the object to the delete manager as still present in the export.
            _deleteObjectsManager.Exist(currentObject);
            
            var path = exportObject.FileNames.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p));

            // Resolves the local XPS path for its check only; CompareFile resolves the same path
            // again.
            _fileImporter.GetFilePathOrThrow(path);

            var xpsFile = currentObject.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name));
            var fileLoadOperation = _ctx.GetFileLoadOperationFactory()
                .Create(xpsFile);

            var cacheObj = new XpsDocumentObject(currentObject, true);

            EventHandler<FileLoadOperationCompletedEventArgs> handler = null;
            // The lambda captures its own delegate variable so that CompareFile can unsubscribe
            // exactly this handler.
            handler = (sender, e) => CompareFile(sender, e, handler, cacheObj, exportObject, _modifier);

            fileLoadOperation.Completed += handler;

            fileLoadOperation.Processing();
        }

        /// <summary>
        /// When the current snapshot holds a supported document, a new snapshot is created and the
        /// import is reported as an empty document. Attributes are then compared only for the names
        /// picked by the ExportObject.AttrsNotToImport predicate.
        /// </summary>
        private void ImportEmptyObject(ExportObject exportObject, Guid parentGuid)
        {
            var currentObject = _repository.GetObject(exportObject.Id);
            _deleteObjectsManager.Exist(currentObject);

            if (currentObject.ActualFileSnapshot.Files.Any(p => FileExtensionHelper.IsSupportedDocument(p.Name)))
            {
                _modifier.EditObject(exportObject.Id).CreateSnapshot(_importReason);
                _importReport.EmptyDocAdded(exportObject.Id, parentGuid, exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
            }
           
            var attrs = exportObject.Attributes.Select(t => new KeyValuePair<string, DValue>(t.Key, new DValue { Value = t.Value }))
                .ToList();

            // Lazy sequence, evaluated again on each Contains call below.
            var attributesToExport = _repository.GetType(exportObject.TypeName).Attributes
                .Where(ExportObject.AttrsNotToImport)
                .Select(x => x.Name);

            var attrsToCheck = attrs.Where(x => attributesToExport.Contains(x.Key));

            var currenAttrs = currentObject.Attributes.Where(x => attributesToExport.Contains(x.Key));

            // SequenceEqual depends on order, so identical values in a different order count as a
            // change.
            if (!currenAttrs.SequenceEqual(attrsToCheck))
            {
                _importReport.AttributesChanged(exportObject.Id, parentGuid, exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                ProjectImportWorker.ModifyAttributes(exportObject, _modifier);
            }
        }

        /// <summary>
        /// Returns true when file counts differ, for example 2 current files against 3 exported
        /// ones, without hashing anything. Otherwise the MD5 values are compared in order; exported
        /// files are hashed lazily, so hashing stops at the first mismatch.
        /// </summary>
        private bool IsNeedToCreateVersion(ExportObject exportObject, IObject currentObject)
        {
            if (exportObject.FileNames.Count != currentObject.ActualFileSnapshot.Files.Count)
            {
                return true;
            }
            
            var currentMd5 = currentObject.ActualFileSnapshot.Files.Select(p => p.Md5);
            var exportMd5 = exportObject.FileNames.Select(p =>
            {
                using (var fileStream = System.IO.File.OpenRead(_fileImporter.GetFilePathOrThrow(p)))
                {
                    return FileHelper.ComputeMd5(fileStream);
                }
            });

            return !currentMd5.SequenceEqual(exportMd5);
        }

        /// <summary>
        /// Creates a new snapshot, reports a content change with the signature flag, and rewrites
        /// attributes; the caller adds the file afterwards.
        /// </summary>
        private void CreateNewVersion(ExportObject exportObject, bool hasSignatures)
        {
            _modifier.EditObject(exportObject.Id).CreateSnapshot(_importReason);
            _importReport.ObjectContentChanged(exportObject.Id, exportObject.ParentId, exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName), hasSignatures);
            ProjectImportWorker.ModifyAttributes(exportObject, _modifier);
        }

        /// <summary>
        /// A non-null path overrides the local path resolved from the first supported document
        /// name.
        /// </summary>
        private void ImportNotXps(ExportObject exportObject, string path = null)
        {
            var currentObject = _repository.GetObject(exportObject.Id);

            _deleteObjectsManager.Exist(currentObject);
            
            var name = exportObject.FileNames.FirstOrDefault(p => FileExtensionHelper.IsSupportedDocument(p));

            var localFilePath = path ?? _fileImporter.GetFilePathOrThrow(name);

            var isXps = FileExtensionHelper.IsXpsAlike(name);
            // An XPS-like file is skipped when the object already has an XPS-like file, since such
            // content goes through the comparison path.
            if (isXps)
            {
                if (currentObject.ActualFileSnapshot.Files.Any(p => FileExtensionHelper.IsXpsAlike(p.Name)))
                {
                    return;
                }
            }

            using (var fileStream = System.IO.File.OpenRead(localFilePath))
            {
                var hasSignatures = false;
                if (isXps)
                {
                    // The file counts as signed when at least one digital signature can be
                    // exported from it.
                    hasSignatures = new DigitalSignatureExporter().ExportFromXps(fileStream).Count > 0;
                }

                // A new version is created only when file counts or MD5 values differ, as
                // IsNeedToCreateVersion decides.
                if (IsNeedToCreateVersion(exportObject, currentObject))
                {
                    CreateNewVersion(exportObject, hasSignatures);
                    _fileImporter.ImportFile(exportObject.Id, localFilePath, name, hasSignatures, _modifier);
                }
            }
        }

        /// <summary>
        /// Completed callback for StartCompareXps. Each failure, including a load error, is caught
        /// and passed to the process listener instead of escaping the event.
        /// </summary>
        internal void CompareFile(object sender, FileLoadOperationCompletedEventArgs e,
            EventHandler<FileLoadOperationCompletedEventArgs> handler, IXpsDocumentObject currentObject, ExportObject exportObject, IModifier modifier)
        {
            // Unsubscribing first ensures this callback runs at most once per load operation.
            try
            {
                ((IFileLoadOperation)sender).Completed -= handler;

                if (e.Error != null)
                {
                    // Rethrows the load error so the catch block below reports it.
                    throw e.Error;
                }

                var xpsFileName = exportObject.FileNames.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p));
                var filePath = _fileImporter.GetFilePathOrThrow(xpsFileName);

                using (var baseFileStream = e.GetStream())
                {
                    var updatableXpsPartDownloader = new UpdatableXpsPartDownloader(currentObject.DObject, _ctx.GetFileLoadOperationFactory(),
                        _repository, new GraphicElementContentFactory(_dispatcher), _dispatcher);
                    // The loaded stream is copied into a memory stream, and the provider builds
                    // the current XPS from it; the local exported file is then compared against
                    // it.
                    using (var compareFileStream = _xpsFileContentProvider.GetXpsFile(currentObject, 
                        updatableXpsPartDownloader, IoUtils.CreateMemoryStream(baseFileStream)))
                    using (var fileStream = System.IO.File.OpenRead(filePath))
                    {
                        _resolver.Compare(fileStream, compareFileStream);
                    }
                }
                

                // A new version replaces the content entirely, so attribute, annotation, message
                // and signature updates are skipped.
                if (_resolver.NewVersion)
                {
                    CreateNewVersion(exportObject, _resolver.HasSignatures);
                    _fileImporter.ImportFile(exportObject.Id, filePath, xpsFileName,
                        _resolver.HasSignatures, _modifier);
                    
                    return;
                }

                // Attributes are compared as raw object pairs, in order, against the current
                // object's attributes.
                var attrs = exportObject.Attributes.Select(t => new KeyValuePair<string, object>(t.Key, t.Value)).ToList();
                if (!currentObject.Attributes.SequenceEqual(attrs))
                {
                    _importReport.AttributesChanged(exportObject.Id, exportObject.ParentId,
                        exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                    ProjectImportWorker.ModifyAttributes(exportObject, _modifier);
                }

                // Same file means nothing beyond attributes needs updating, so annotation, message
                // and signature checks are skipped.
                if (_resolver.SameFile)
                {
                    return;
                }
                
                // After the annotations are saved, zero annotation files on the object selects the
                // "added" report; otherwise "changed" is reported.
                if (!_resolver.SameAnnotations)
                {
                    AnnotationsModifier.SaveToDb(_resolver.NewAnnotations, currentObject,
                        modifier.EditObject(exportObject.Id), _ctx);

                    if (AnnotationsBuilder.GetAnnotationFiles(currentObject.Files).Count == 0)
                    {
                        _importReport.AnnotationsAdded(exportObject.Id, exportObject.ParentId,
                            exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                    }
                    else
                    {
                        _importReport.AnnotationsChanged(exportObject.Id, exportObject.ParentId,
                            exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                    }
                }

                if (!_resolver.SameAnnotationMessages)
                {
                    AnnotationsModifier.SaveMessages(new List<XpsRender.Annotations.Chat.DAnnotationMessage>(_resolver.NewAnnotationMessages),
                            currentObject, modifier.EditObject(exportObject.Id), _ctx);
                    _importReport.AnnotationMessagesChanged(exportObject.Id, exportObject.ParentId,
                        exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                }

                // Signature definitions are replaced from the resolver only when the comparison
                // found them different.
                if (!_resolver.SameSignatureDefinitions)
                {
                    ReplaceSignatureDefinitions(modifier.EditObject(exportObject.Id), _resolver);
                     _importReport.SignatureRequestsChanged(exportObject.Id, exportObject.ParentId,
                        exportObject.DisplayName, _typeHelper.GetNType(exportObject.TypeName));
                }
            }
            catch (Exception ex)
            {
                _processListener.ExceptionOccured(ex);
            }
        }
    }
}
