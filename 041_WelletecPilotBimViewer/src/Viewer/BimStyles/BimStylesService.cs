/*
 * Creates, renames, edits and deletes style objects of type bim_style and their folders of type
 * bim_styleFolder through the object modifier, and checks the current person's access rights. Each
 * public mutating method queues its changes on the modifier and calls Apply once at the end, so a
 * style's attributes and links are committed together. Links to other objects are two-way simple
 * links named "bimStyleRelation:" followed by a link type. CreateStyle adds all of them, and
 * EditStyle reconciles the existing set with a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IType _bimStyleType;
        private readonly IType _bimStyleFolderType;

        public BimStylesService(IObjectsRepository repository, IObjectModifier modifier)
        {
            _repository = repository;
            _modifier = modifier;
            // Both types are looked up once here and reused for every object created later.
            _bimStyleType = _repository.GetType("bim_style");
            _bimStyleFolderType = _repository.GetType("bim_styleFolder");
        }

        public IDataObject CreateStyle(IDataObject styleFolder, Guid styleId, string name, bool isDefault, IList<(Guid, string)> searchSets)
        {
            // The caller supplies the id, so links can be added by that id before Apply and the
            // caller can refer to the object before it is committed.
            IObjectBuilder objectBuilder = _modifier.Create(styleId, styleFolder, _bimStyleType);
            SetAttributes(objectBuilder, name, isDefault);
            SetStyleRelations(_modifier, styleId, searchSets, "bimStyleRelation");
            _modifier.Apply();
            return objectBuilder.DataObject;
        }

        public IDataObject CreateStyleFolder(IDataObject journalsFolder, Guid journalFolderId, string name)
        {
            var objectBuilder = _modifier.Create(journalFolderId, journalsFolder, _bimStyleFolderType);
            objectBuilder.SetAttribute("name", name);
            _modifier.Apply();
            return objectBuilder.DataObject;
        }

        public void EditName(string name, Guid objectId)
        {
            _modifier.EditById(objectId).SetAttribute("name", name);
            _modifier.Apply();
        }

        /// <summary>
        /// The style object must already exist, because it is edited by id and its current
        /// Relations are read for the reconciliation.
        /// </summary>
        public void EditStyle(string name, bool isolate, IList<(Guid, string)> searchSets, IDataObject styleObject)
        {
            IObjectBuilder objectBuilder = _modifier.EditById(styleObject.Id);
            SetAttributes(objectBuilder, name, isolate);
            UpdateStyleRelations(_modifier, styleObject, searchSets, "bimStyleRelation");
            _modifier.Apply();
        }

        private void SetAttributes(IObjectBuilder builder, string name, bool isDefault)
        {
            builder.SetAttribute("name", name);
            // The flag is stored as an integer attribute through ToInt.
            builder.SetAttribute("defaultStyle", isDefault.ToInt());
        }

        private void UpdateStyleRelations(IObjectModifier modifier, IDataObject journalSource, IList<(Guid, string)> newRelationIds, string relationName)
        {
            // ToDictionary throws for duplicate ids in newRelationIds.
            var oldRelations = journalSource.Relations.Where(x => x.Name.StartsWith(relationName + ":", StringComparison.Ordinal)).ToList();
            var newRelations = newRelationIds.ToDictionary(x => x.Item1, x => x.Item2);
            // Links are compared by target and whole name, so an unchanged link stays, and a link
            // whose target was dropped or whose link type changed is replaced.
            var newRelationsIds = newRelations.Keys.Where(id => !oldRelations.Any(x => x.TargetId == id && x.Name == $"{relationName}:{newRelations[id]}")).ToList();

            // Worked example: the old links are to A as "bimStyleRelation:x" and to B as
            // "bimStyleRelation:y", and the new set is {A:x, B:w, C:z}. A stays, B is removed here
            // and re-added below with w, and C is added.
            var relationsToRemove = oldRelations.Where(x => !newRelations.TryGetValue(x.TargetId, out var linkType) || x.Name != $"{relationName}:{linkType}").ToList();
            foreach (var objectRelation in relationsToRemove)
            {
                modifier.RemoveLink(journalSource, objectRelation);
            }

            foreach (var id in newRelationsIds)
            {
                // The relation name carries the link type after a colon, for example
                // "bimStyleRelation:someType"; UpdateStyleRelations finds the old links by that
                // prefix, so the prefix must stay identical.
                modifier.AddTwoWayRelation(journalSource.Id, id, ObjectRelationType.SimpleLink, $"{relationName}:{newRelations[id]}");
            }
        }

        /// <summary>
        /// Adds a link for every pair without looking at existing links, which suits an object
        /// created in the same batch.
        /// </summary>
        private void SetStyleRelations(IObjectModifier modifier, Guid journalId, IList<(Guid, string)> newRelationIds, string relationName)
        {
            foreach (var (relationId, linkType) in newRelationIds)
            {
                modifier.AddTwoWayRelation(journalId, relationId, ObjectRelationType.SimpleLink, $"{relationName}:{linkType}");
            }
        }

        /// <summary>
        /// All deletions go into one Apply, and an empty list still calls Apply.
        /// </summary>
        public void DeleteStyles(List<Guid> journalIds)
        {
            foreach (var journalId in journalIds)
            {
                _modifier.DeleteById(journalId);
            }
            _modifier.Apply();
        }

        /// <summary>
        /// Both rights checks read the current person's access to the given object and test a
        /// single flag; creation rights are checked on the parent rather than on the new object.
        /// </summary>
        public bool HasRightsToEditStyle(Guid id)
        {
            var access = _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id);
            return access.HasFlag(AccessLevel.Edit);
        }

        public bool HasRightsToCreateStyle(Guid parentId)
        {
            var access = _repository.GetCurrentAccess(parentId, _repository.GetCurrentPerson().Id);
            return access.HasFlag(AccessLevel.Create);
        }
    }
}
