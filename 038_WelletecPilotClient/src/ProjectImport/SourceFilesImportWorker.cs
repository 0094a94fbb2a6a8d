/*
 * Applies an exported object tree to the repository. The tree's descendants are walked
 * depth-first, parents before children, and every change is collected in one modifier that is
 * applied once at the end. Whether an object is created, restored or edited depends on its state
 * in the list passed to SetLoadedObjects. That list and SetSourceDirectory must be set before Run.
 * For File objects, the file is read from the source directory and added with a thumbnail, unless
 * its MD5 matches the stored file. Cancellation is checked before each element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Core;
using Pri.LongPath;

using static Welletec.Pilot.Client.ProjectImport.ProjectImportWorker;

namespace Welletec.Pilot.Client.ProjectImport
{
    internal class SourceFilesImportWorker : ISourceFilesImportWorker
    {
        private readonly IContext _ctx;
        /// <summary>
        /// Recreated on every Run, so changes from one run never mix with another.
        /// </summary>
        private IModifier _modifier;
        private CancellationTokenSource _cancellationTokenSource;
        private string _directoryPath;

        public EventHandler OnNextElementStarted { get; set; }
        public EventHandler<ExceptionEventArgs> OnExceptionOccured { get; set; }

        /// <summary>
        /// Starts empty, so IsObjectExists throws for every id until SetLoadedObjects is called.
        /// </summary>
        private List<IObject> _loadedObjects = new List<IObject>();

        public SourceFilesImportWorker(IContext context)
        {
            _ctx = context;
        }

        public void SetSourceDirectory(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        public void Run(SaveProjectDialog.ExportObject exportObject, Guid parentGuid, CancellationTokenSource cancellationTokenSource) 
        {
            _cancellationTokenSource = cancellationTokenSource;
            _modifier = _ctx.GetRepository().NewModifier();
            // The root export object is not processed itself. Only its descendants are, each with
            // its own parent's id.
            foreach (var child in exportObject.Children)
            {
                ImportObject(child, exportObject.Id);
            }

            // Apply runs once, only when some change was recorded.
            if (_modifier.AnyChanges())
            {
                _modifier.Apply();
            }
        }

        public void SetLoadedObjects(List<IObject> loadedObjects)
        {
            _loadedObjects = loadedObjects;
        }

        private void ImportObject(SaveProjectDialog.ExportObject exportObject, Guid parentGuid)
        {

            // The parent is processed before its children, so a new parent is created in the
            // modifier before any child that points to it.
            ProcessExportObject(exportObject, parentGuid);
            foreach (var child in exportObject.Children)
            {
                ImportObject(child, exportObject.Id);
            }
        }

        private void ProcessExportObject(SaveProjectDialog.ExportObject exportObject, Guid parentGuid)
        {
            // Throws OperationCanceledException between elements once the token is cancelled.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            OnNextElementStarted(this, EventArgs.Empty);
            // The type is resolved first, so an unknown type name fails even for objects that
            // already exist.
            var nType = GetNType(exportObject.TypeName);
            if (!IsObjectExists(exportObject.Id))
            {
                // An object missing from the repository is restored under its old id if it was
                // permanently deleted, and otherwise created.
                AddNewObject(exportObject, parentGuid, nType, IsObjectDeleted(exportObject.Id));
                return;
            }

            EditObject(exportObject);
        }

        private void EditObject(SaveProjectDialog.ExportObject exportObject)
        {
            var existObject = _ctx.GetRepository().GetObject(exportObject.Id);
            // SequenceEqual is order-sensitive, so the same attributes in a different order also
            // lead to ModifyAttributes.
            if (!existObject.Attributes.SequenceEqual(exportObject.Attributes.Select(t =>
                                                                                        new KeyValuePair<string, object>(t.Key, t.Value))))
            {
                ModifyAttributes(exportObject, _modifier);
            }
            if (exportObject.TypeName == "File")
            {
                // An empty result skips the file update, but attribute changes made above are
                // kept.
                var filePath = GetFilePathOrThrow(Path.Combine(_directoryPath, exportObject.RelativePath), exportObject.LocationName);
                if (String.IsNullOrEmpty(filePath))
                {
                    return;
                }
                if (CompareFiles(filePath, exportObject))
                {
                    return;
                }
                // A snapshot is created before the new file is added.
                _modifier.EditObject(exportObject.Id).CreateSnapshot(LocalizationResources.ImportingProject);
                
                AddFile(_modifier.EditObject(exportObject.Id), filePath);
                AddRelations(exportObject);
            }
        }

        private bool CompareFiles(string importingFile, SaveProjectDialog.ExportObject exportObject)
        {
            var existObject = _ctx.GetRepository().GetObject(exportObject.Id);
            var fileInfo = existObject.Files.FirstOrDefault();
            // Only the object's first file is compared. An object with no files always counts as
            // changed.
            return fileInfo != null && fileInfo.Md5 == FileHelper.ComputeMD5(importingFile);
        }

        private void AddNewObject(SaveProjectDialog.ExportObject exportObject, Guid parentGuid, NType type, bool isDeleted = false)
        {
            // Each exported value is converted to a DValue before being set on the builder.
            var attributes =
                exportObject.Attributes.Select(a => new KeyValuePair<string, DValue>(a.Key, DValue.GetDValue(a.Value)))
                    .ToList();

            var builder = isDeleted
                ? _modifier.RestorePermanentlyDeletedObject(exportObject.Id, parentGuid, type)
                : _modifier.CreateObject(exportObject.Id, parentGuid, type);

            builder.SetAttributes(attributes);

            if (exportObject.TypeName == "File")
            {
                var filePath = GetFilePathOrThrow(Path.Combine(_directoryPath, exportObject.RelativePath), exportObject.LocationName);
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                AddFile(builder, filePath);
                AddRelations(exportObject);
            }
        }

        private void AddFile(IObjectChangeBuilder builder, string filePath)
        {
            builder.AddFile(new DocumentInfo(filePath), _ctx.GetFileStorage());
            AddThumbnail(builder, filePath);
        }

        private void AddThumbnail(IObjectChangeBuilder builder, string filePath)
        {
            var thumbnail = ThumbnailHelper.GetThumbnail(filePath);
            // If the builder already has a file with the thumbnail's name, that file is replaced
            // instead of added again.
            if (thumbnail != null)
                builder.AddOrReplaceFile(thumbnail, builder.FindFileByName(thumbnail), _ctx.GetFileStorage());
        }
        private void AddRelations(SaveProjectDialog.ExportObject exportObject)
        {
            foreach (var r in exportObject.Relations)
            {
                // Relations are added only when a file is added, which happens for File objects
                // after a create or a changed file.
                _modifier.AddRelation(exportObject.Id, r.Value, r.Key);
            }
        }

        private bool IsObjectExists(Guid id)
        {
            // An id absent from the loaded objects throws, so every exported id must have been
            // loaded.
            var obj = _loadedObjects.FirstOrDefault(o => o.Id == id);

            if (obj == null)
                throw new NullReferenceException(nameof(obj));

            // A permanently deleted object is reported as not existing, which leads to its
            // restoration.
            if (obj.IsDeleted) return false;
            
            // An object in the recycle bin stops the import and asks the user to restore it.
            if (obj.IsInRecycleBin)
                throw new ImportException(
                    string.Format(LocalizationResources.ObjectIsInRecycleBinFormatString, obj.GetTitle()), "",
                    LocalizationResources.RestoreObjectIfPossible);
            // A Removed data state also counts as not existing, so the object is created anew.
            return obj.DataState != DataState.Removed;
        }

        private bool IsObjectDeleted(Guid id)
        {
            var obj = _loadedObjects.FirstOrDefault(o => o.Id == id);

            if (obj == null)
                throw new NullReferenceException(nameof(obj));

            if (obj.IsDeleted)
                return true;
            return false;
        }

        private NType GetNType(string typeName)
        {
            var nType = _ctx.GetRepository().GetType(typeName);
            // The repository reports an unknown type name with Id -1, and this is turned into an
            // ImportException.
            if (nType.Id == -1)
                throw new ImportException(string.Format(LocalizationResources.NonExistenTypeNameErrorFormat, typeName));
            return nType;
        }
    }
}
