/*
 * Shared base for export modes. It holds the export options and the types to ignore, provides the
 * common check for whether an object may be exported, and copies relations of one type onto an
 * export node. Subclasses supply the type filter, the linked-id sets, relation collection and node
 * creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportModes
{
    public abstract class ExportModeBase : IExportMode
    {
        protected readonly IExportInfo _exportInfo;
        protected readonly IEnumerable<INType> _typesToIgnore;

        public abstract ITypeFilter Filter { get; }

        public abstract HashSet<Guid> LinkedSourceObjectIds { get; set; }
        public abstract HashSet<Guid> LinkedSourceFoldersIds { get; set; }

        protected ExportModeBase(IExportInfo exportInfo, IEnumerable<INType> typesToIgnore)
        {
            _exportInfo = exportInfo;
            // A null list becomes empty, so the Contains check later never meets null.
            _typesToIgnore = typesToIgnore ?? new List<INType>();
        }

        /// <summary>
        /// The checks run in order. A null object or type, type id 1 and ignored types come first;
        /// then deleted or recycled objects, then non-existent data, then secret objects unless
        /// IncludeSecretFiles is set. SecretInfo is read only after the earlier checks have passed.
        /// </summary>
        public virtual bool CanCreateExportObject(IObject obj, ExportObjectGost parent = null)
        {
            if ((obj?.Type == null) || (obj.Type.Id == 1) || _typesToIgnore.Contains(obj.Type))
                return false;

            if (obj.IsDeleted || obj.IsInRecycleBin)
                return false;

            if (obj.DataState == DataState.NonExistent)
                return false;

            if (!_exportInfo.IncludeSecretFiles && obj.SecretInfo.IsSecret)
                return false;

            return true;
        }

        protected void SaveRelations(ExportObjectGost obj, RelationType relationType)
        {
            // With no relation collection on the storage object, the node gets no relations.
            if (obj.StorageObject.Relations == null)
                return;

            // Only relations of the requested type are copied, each as a new Relation with the
            // same id, target, type, name and version.
            foreach (var rel in obj.StorageObject.Relations.Where(x => x.Type == relationType).ToList())
            {
                obj.Relations.Add(new Relation(rel.Id, rel.TargetId, rel.Type, rel.Name, rel.VersionId));
            }
        }

        public abstract Task AddRelationsAsync(IObject obj);

        public abstract ExportObjectGost CreateExportObject(IDocumentObject obj, ExportObjectGost parent);
    }
}
