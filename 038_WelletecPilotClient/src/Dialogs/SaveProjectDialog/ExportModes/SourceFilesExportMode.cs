/*
 * Export mode for source files. File objects become Document nodes, possibly with a shortened
 * name, and every other type becomes a Folder; each node records its Main relations. In a partial
 * export only objects whose ids are in LinkedSourceObjectIds are accepted. AddRelationsAsync
 * pushes the linked sets one level down each time a linked folder is visited. A parent must
 * therefore be processed before its children for them to pass the partial-export check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Pri.LongPath;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes
{
    internal class SourceFilesExportMode : ExportModeBase
    {
        private readonly IProjectionsRepository _repository;
        private readonly ITypeFilter _filter;
        private readonly bool _isPartialExport;

        public SourceFilesExportMode(IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            IEnumerable<INType> typesToIgnore,
            IExportInfo info, bool isPartialExport) : base(info, typesToIgnore)
        {
            _repository = repository;
            // Uses a storage-based type filter built from the repository and dispatcher, unlike
            // the documents mode.
            _filter = new PilotStorageTypeFilter(_repository, dispatcher);
            _isPartialExport = isPartialExport;
            LinkedSourceObjectIds = new HashSet<Guid>();
            LinkedSourceFoldersIds = new HashSet<Guid>();
        }

        public override ITypeFilter Filter => _filter;
        public override HashSet<Guid> LinkedSourceObjectIds { get; set; }
        public override HashSet<Guid> LinkedSourceFoldersIds { get; set; }

        /// <summary>
        /// Runs synchronously and returns a completed task. For a folder already in
        /// LinkedSourceFoldersIds, its Project_folder and File children are added to
        /// LinkedSourceObjectIds. The Project_folder children are also added to
        /// LinkedSourceFoldersIds, so the descent continues when they are visited.
        /// </summary>
        public override Task AddRelationsAsync(IObject obj)
        {
            if (LinkedSourceFoldersIds.Contains(obj.Id))
            {
                foreach (var child in obj.Children)
                {
                    // The type of each child is looked up in the repository by id.
                    var childType = _repository.GetType(child.TypeId);
                    if ((childType.Name != "Project_folder") && (childType.Name != "File"))
                        continue;
                    LinkedSourceObjectIds.Add(child.ObjectId);
                    if (childType.Name != "Project_folder")
                        continue;
                    LinkedSourceFoldersIds.Add(child.ObjectId);
                }
            }
            return Task.CompletedTask;
        }

        public Task ExecuteFinalExportStep(Package package)
        {
            return Task.CompletedTask;
        }

        public override bool CanCreateExportObject(IObject obj, ExportObjectGost parent = null)
        {
            if (!base.CanCreateExportObject(obj, parent))
                return false;

            // Outside a partial export this check is skipped and every object passing the base
            // rules reaches the type filter.
            if (_isPartialExport && !LinkedSourceObjectIds.Contains(obj.Id))
                return false;

            return Filter.Matches(obj.Type.Id);
        }

        public override ExportObjectGost CreateExportObject(IDocumentObject obj, ExportObjectGost parent)
        {
            ExportObjectGost res;
            // Only the type named File becomes a Document; its LocationName may be shortened.
            if (obj.Type.Name == "File")
            {
                res = new Document(obj, parent);
                ProcessSourceFileName(res);
            }
            else
                res = new Folder(obj, parent);

            SaveRelations(res, RelationType.Main);

            return res;
        }

        /// <summary>
        /// If the name without its extension is longer than FileMaxNumberOfSymbols, the stem keeps
        /// its first max-1 characters and gets "~", so it is exactly max long. For example, with
        /// max 8, specification.pdf becomes specifi~.pdf. Shorter names leave LocationName
        /// unchanged. A maximum below 1 would make Substring throw ArgumentOutOfRangeException once
        /// a name is long enough.
        /// </summary>
        private void ProcessSourceFileName(ExportObjectGost file)
        {
            var fileName = file.StorageObject.GetTitle();
            var withoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            if (withoutExtension.Length > _exportInfo.FileMaxNumberOfSymbols)
            {
                withoutExtension = withoutExtension.Substring(0, _exportInfo.FileMaxNumberOfSymbols - 1) + "~";
                file.LocationName = withoutExtension + extension;
            }
        }
    }
}
