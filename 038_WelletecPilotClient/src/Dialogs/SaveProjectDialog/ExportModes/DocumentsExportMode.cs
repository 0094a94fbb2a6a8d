/*
 * Export mode for documents. It decides which objects are exported and turns them into Document or
 * Folder nodes, recording only Complex relations. Shortcuts are resolved to their target object.
 * AddRelationsAsync follows each Main relation of an object and records the target and its
 * exportable ancestors in LinkedSourceObjectIds. Targets of type Project_folder are also recorded
 * in LinkedSourceFoldersIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes
{
    internal class DocumentsExportMode : ExportModeBase
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ITypeFilter _filter;

        public DocumentsExportMode(IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            IEnumerable<INType> typesToIgnore,
            IConnectionListener connectionListener,
            IExportInfo exportInfo) : base(exportInfo, typesToIgnore)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            // The filter gets a delegate that returns the repository rather than the repository
            // itself.
            _filter = new ExportImportTypeFilter(() => _repository);
            LinkedSourceObjectIds = new HashSet<Guid>();
            LinkedSourceFoldersIds = new HashSet<Guid>();
        }

        public override ITypeFilter Filter => _filter;
        public override HashSet<Guid> LinkedSourceObjectIds { get; set; }
        public override HashSet<Guid> LinkedSourceFoldersIds { get; set; }

        /// <summary>
        /// Targets are loaded one at a time, each awaited before the next. The relations are copied
        /// with ToList first, so the loop does not run over a live collection across awaits. Only
        /// the base checks are applied, so the remarks-folder exclusion and the type filter of this
        /// mode do not stop a target from being linked.
        /// </summary>
        public override async Task AddRelationsAsync(IObject obj)
        {
            foreach (var rel in obj.Relations.Where(r => r.Type == RelationType.Main).ToList())
            {
                var relObj = await LoadObject(rel.TargetId);
                if (base.CanCreateExportObject(relObj))
                {
                    LinkedSourceObjectIds.Add(rel.TargetId);
                    SetAncestors(relObj, LinkedSourceObjectIds);
                    if (relObj.Type.Name == "Project_folder")
                        LinkedSourceFoldersIds.Add(rel.TargetId);
                }
            }
        }

        public override ExportObjectGost CreateExportObject(IDocumentObject obj, ExportObjectGost parent)
        {
            // A shortcut returns before SaveRelations, so its node records no Complex relations.
            if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8" && obj.Attributes != null)
                return HandleShortCut(obj, parent);

            ExportObjectGost res;
            // Types with files become documents; every other type becomes a folder.
            if (obj.Type.HasFiles)
                res = CreateDocument(obj, parent);
            else
                res = new Folder(obj, parent);

            SaveRelations(res, RelationType.Complex);

            return res;
        }

        /// <summary>
        /// Applies the shared base rules first. It then rejects the doc_remarksFolder type and
        /// finally asks the type filter.
        /// </summary>
        public override bool CanCreateExportObject(IObject obj, ExportObjectGost parent = null)
        {
            if (!base.CanCreateExportObject(obj, parent))
                return false;

            // Blocking the export of documents located inside remarks
            if (obj.Type.Name == "doc_remarksFolder")
            {
                return false;
            }

            return Filter.Matches(obj.Type.Id);
        }

        #region CreateDocument

        private static ExportObjectGost CreateDocument(IDocumentObject obj, ExportObjectGost parent)
        {
            ExportObjectGost res = new Document(obj, parent);
            return res;
        }

        private ExportObjectGost HandleShortCut(IDocumentObject obj, ExportObjectGost parent)
        {
            // Guid.Parse throws FormatException if the stored attribute text is not a GUID.
            var shortCutObjectGuid = Guid.Parse(obj.Attributes["Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885"].ToString());
            var shortCutObject = _repository.GetObject(shortCutObjectGuid);

            // The target object is wrapped and the shortcut is passed as the third argument. The
            // node then shows the target's data but takes ShortCutId and ParentId from the
            // shortcut.
            return new Document(new DocumentObject(shortCutObject, true), parent, obj);
        }

        #endregion

        /// <summary>
        /// Recurses upward before adding, so ancestors enter the set before the object itself. The
        /// climb stops at a missing parent, at a parent that fails the base check, or at a
        /// project-type parent. For example, document D in folder F in project P adds F and then D.
        /// </summary>
        private void SetAncestors(IObject cacheObject, HashSet<Guid> result)
        {
            if ((cacheObject.Parent != null) && base.CanCreateExportObject(cacheObject.Parent) && !cacheObject.Parent.Type.IsProject)
                SetAncestors(cacheObject.Parent, result);
            result.Add(cacheObject.Id);
        }

        /// <summary>
        /// Builds a new loader chain at minimum priority on every call; nothing is reused between
        /// loads.
        /// </summary>
        private async Task<IObject> LoadObject(Guid id)
        {
            var objectsLoader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Min);
            var simultaneousObjectsLoader = new SimultaneousLoader(objectsLoader);
            var asyncLoader = new AsyncObjectLoader(simultaneousObjectsLoader);
            return await asyncLoader.LoadAsync(id);
        }

        private bool IsActualSnapshotsRemarksFolder(INFilesSnapshot snapshot, IObject remarksFolder)
        {
            return true;
        }
    }
}
