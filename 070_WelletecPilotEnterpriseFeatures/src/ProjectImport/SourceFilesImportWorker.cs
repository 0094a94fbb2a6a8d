/*
 * Imports an exported object tree by recording creates, restores, edits, files and relations in
 * one modifier. Run builds the modifier on the dispatcher thread, walks the root's descendants
 * depth-first, and applies the changes once at the end. RunForEcmFiles walks EcmChildren into a
 * caller's modifier and applies nothing. For each node, the loaded-objects manager chooses between
 * create, restore and edit, and the report records what changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using LocalizationResources = Welletec.Pilot.Client.LocalizationResources;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.File;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public interface ISourceFilesImportWorker
    {
    
        EventHandler OnNextElementStarted { get; set; }
        EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }
        ImportReport Run(ExportObject exportObject,  Guid parentGuid, CancellationTokenSource cancellationTokenSource, ImportReport importReport, ILoadedObjectsManager loadedObjectsManager);
        void SetSourceDirectory(string directoryPath);
    }
    
    internal class SourceFilesImportWorker : ISourceFilesImportWorker
    {
        private readonly IContext _ctx;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IFileImporter _fileImporter;
        private readonly IImportDeleteManager _deleteManager;
        private ILoadedObjectsManager _loadedObjectsManager;
        private ImportReport _importReport;
        private CancellationTokenSource _cancellationTokenSource;
        #region EventHandlers

        public EventHandler OnNextElementStarted { get; set; }

        public EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }

        #endregion
        private readonly IReadOnlyDictionary<int, INType> _types;
        private IModifier _modifier;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// This is empty by default, so Path.Combine returns the object's RelativePath unchanged
        /// until SetSourceDirectory is called.
        /// </summary>
        private string _directoryPath;

        public SourceFilesImportWorker(IContext context, IContextThreadDispatcher dispatcher,
            IFileImporter fileImporter, IImportDeleteManager deleteManager = null)
        {
            _ctx = context;
            _directoryPath = string.Empty;
            _dispatcher = dispatcher;
            _fileImporter = fileImporter;
            _deleteManager = deleteManager;
            _repository = _ctx.GetRepository();
            _types = _repository.GetTypes();
        }

        public void SetSourceDirectory(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        public ImportReport Run(ExportObject exportObject, Guid parentGuid, CancellationTokenSource cancellationTokenSource, ImportReport importReport, ILoadedObjectsManager loadedObjectsManager)
        {
            // A new report is built from the given one, and only the new one is returned.
            _importReport = new ImportReport(importReport);
            _loadedObjectsManager = loadedObjectsManager;
            _dispatcher.Invoke(() =>
            {
                _cancellationTokenSource = cancellationTokenSource;
                _modifier = _repository.NewImportModifier();
                // The root object itself is not imported. Its children are, with the root's Id as
                // their parent.
                foreach (var child in exportObject.Children)
                    ImportObject(child, exportObject.Id);
                // Changes are only recorded during the walk, and nothing is applied until this
                // single Apply.
                if (_modifier.AnyChanges())
                    _modifier.Apply();
            });
            return _importReport;
        }

        /// <summary>
        /// Unlike Run, this takes the caller's report and modifier as they are, does not switch to
        /// the dispatcher and applies nothing.
        /// </summary>
        public void RunForEcmFiles(ExportObject ecmObject, CancellationTokenSource cancellationTokenSource, ImportReport importReport, IModifier modifier, ILoadedObjectsManager loadedObjectsManager)
        {
            _loadedObjectsManager = loadedObjectsManager;
            _importReport = importReport;
            _modifier = modifier;
            _cancellationTokenSource = cancellationTokenSource;
            foreach (var child in ecmObject.EcmChildren)
                ImportObject(child, ecmObject.Id);
        }

        private void ImportObject(ExportObject exportObject, Guid parentGuid)
        {
            ProcessExportObject(exportObject, parentGuid);
            // Parents are processed before their children, so a created parent is already recorded
            // when its children are added under its Id.
            foreach (var element in exportObject.Children)
            {
                ImportObject(element, exportObject.Id);
            }
        }

        private void ProcessExportObject(ExportObject exportObject, Guid parentGuid)
        {
            // Cancellation is checked once per object, so a cancel takes effect at the next
            // object.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            OnNextElementStarted(this, EventArgs.Empty);
            _deleteManager?.Exist(exportObject.Id);
            var nType = GetNType(exportObject.TypeName);
            // IsObjectExists may throw ImportException for rejected, recycle-bin or forbidden
            // objects. Example: a loaded object with IsDeleted set gives false here and true from
            // IsObjectDeleted, so it is restored. A publicly deleted object gives false from both,
            // so it is created.
            if (!_loadedObjectsManager.IsObjectExists(exportObject.Id))
            {
                 AddNewObject(exportObject, parentGuid, nType, _loadedObjectsManager.IsObjectDeleted(exportObject.Id));
            }
            else
            {
                EditObject(exportObject);
            }
        }

        private void EditObject(ExportObject exportObject)
        {
            var obj = _ctx.GetRepository().GetObject(exportObject.Id);

            // Raw values are wrapped for comparison. SequenceEqual is order-sensitive, so the same
            // attributes in another order also count as a change.
            var attributesToCompare =
                exportObject.Attributes.Select(t => new KeyValuePair<string, DValue>(t.Key, new DValue() { Value = t.Value })).ToList();
            if (!obj.Attributes.SequenceEqual(attributesToCompare))
            {
                _importReport.AttributesChanged(exportObject.Id, exportObject.ParentId, exportObject.DisplayName, GetNType(exportObject.TypeName));
                ProjectImportWorker.ModifyAttributes(exportObject, _modifier);
            }

            // Only File objects carry content. An empty path skips the content update, and a
            // matching MD5 means the content is unchanged, so no snapshot is made.
            if (exportObject.TypeName == "File")
            {
                var importingFile = _fileImporter.GetFilePathOrThrow(exportObject.LocationName, Path.Combine(_directoryPath, exportObject.RelativePath));
                if (string.IsNullOrEmpty(importingFile))
                    return;
                if (CompareFiles(importingFile, exportObject))
                    return;
                // The snapshot is recorded before the new file is added. For an existing object,
                // relations are added only when its content changed.
                _modifier.EditObject(exportObject.Id).CreateSnapshot(LocalizationResources.ImportingProject);
                _importReport.ObjectContentChanged(exportObject.Id, exportObject.ParentId, exportObject.DisplayName, GetNType(exportObject.TypeName), false);
                AddFile(_modifier.EditObject(exportObject.Id), importingFile);
                AddRelations(exportObject);
            }
        }

        private bool CompareFiles(string importingFile, ExportObject exportObject)
        {
            var obj = _ctx.GetRepository().GetObject(exportObject.Id);
            var currentFile = obj.ActualFileSnapshot.Files.FirstOrDefault();
            // An object with no current file compares unequal, so the importing file is added to
            // it.
            return currentFile != null && Equals(currentFile.Md5, FileHelper.ComputeMd5(importingFile));
        }

        private void AddNewObject(ExportObject exportObject, Guid parentGuid, INType type, bool isDeleted = false)
        {
            var attributesToAdd =
                 exportObject.Attributes.Select(a => new KeyValuePair<string, DValue>(a.Key, DValue.GetDValue(a.Value))).
                     ToList();
            // A loaded, permanently deleted object is restored under its Id; otherwise a new
            // object is created with the exported Id.
            var builder = isDeleted 
                ? _modifier.RestorePermanentlyDeletedObject(exportObject.Id, parentGuid, type.Id) 
                : _modifier.CreateObject(exportObject.Id, parentGuid, type);
            _importReport.ObjectCreated(exportObject.Id, exportObject.ParentId, exportObject.DisplayName, GetNType(exportObject.TypeName));
            
            builder.SetAttributes(attributesToAdd);
            if (exportObject.TypeName == "File")
            {
                var importingFile = _fileImporter.GetFilePathOrThrow(exportObject.LocationName, Path.Combine(_directoryPath, exportObject.RelativePath));
                // With no file path, the object is still created with its attributes, but without
                // a file or relations.
                if (string.IsNullOrEmpty(importingFile))
                    return;

                AddFile(builder, importingFile);
                AddRelations(exportObject);
            }
        }

        private void AddFile(IObjectChangeBuilder builder, string filePath)
        {
            builder.AddFile(new DocumentInfo(filePath), _ctx.GetFileStorage());
            AddThumbnail(builder, filePath);
        }

        private void AddRelations(ExportObject exportObject)
        {
            // Relations are added only to targets that exist; a target missing from the loaded
            // list is skipped.
            foreach (var targetLink in exportObject.Relations)
            {
                if (_loadedObjectsManager.IsObjectExists(targetLink.Value))
                    _modifier.AddRelation(exportObject.Id, targetLink.Value, (RelationType) targetLink.Key);
            }
        }

        private void AddThumbnail(IObjectChangeBuilder builder, string filePath)
        {
            // A thumbnail is stored only when the provider returns one, under the thumbnail's own
            // name.
            var thumbnail = ThumbnailProvider.GetThumbnail(filePath);
            if (thumbnail != null)
            {
                builder.AddOrReplaceFile(thumbnail, thumbnail.Name, _ctx.GetFileStorage());
            }
        }

        private INType GetNType(string typeName)
        {
            // This is a linear scan by name over all repository types. Unlike the
            // ImportTypesHelper cache, it does not skip deleted types, and it returns MType.Null
            // when nothing matches.
            foreach (var type in _types)
            {
                if (type.Value.Name == typeName)
                    return type.Value;
            }
            return MType.Null;
        }
    }
}
