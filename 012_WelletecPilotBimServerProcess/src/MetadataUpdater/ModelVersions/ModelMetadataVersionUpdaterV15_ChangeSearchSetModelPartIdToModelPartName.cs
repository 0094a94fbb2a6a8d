/*
 * Rewrites the saved search sets of a coordination model so that conditions matching a model part
 * by its GUID id match it by its name instead. Update finds the model's search sets folder and
 * walks every object below it depth first. For each object that holds a search request, it
 * deserializes the JSON, edits the matching conditions and queues the re-serialized JSON on one
 * shared modifier. The modifier is applied only when something changed, and afterwards the V12
 * updater runs on the same model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    internal class ModelMetadataVersionUpdaterV15_ChangeSearchSetModelPartIdToModelPartName : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly INType _searchSetFolderType;
        private readonly INType _searchSetType;
        private readonly ICoordinationModelService _coordinationModelService;

        public ModelMetadataVersionUpdaterV15_ChangeSearchSetModelPartIdToModelPartName(IDataSource dataSource,
            IFileStorage fileStorage, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;
            // Either type can come back null, and in that case Update makes no edits.
            _searchSetFolderType = _dataSource.GetType("bim_searchSetsFolder");
            _searchSetType = _dataSource.GetType("bim_searchSet"); 
        }

        public void Update(INObject coordinationModel)
        {
            var modifier = _dataSource.GetModifier();

            if (_searchSetFolderType == null || _searchSetType == null)
                return;

            TraverseCoordinationModelChildren(coordinationModel, modifier);
            
            // Edits from all search sets collect on this single modifier and are written by one
            // Apply; if no condition was converted, nothing is written.
            if (modifier.AnyChanges())
                modifier.Apply();

            // V12 runs only after this updater's own changes have been applied.
            var v12Updater = new ModelMetadataVersionUpdaterV12(_dataSource, _fileStorage, _coordinationModelService);
            v12Updater.Update(coordinationModel);
        }

        private void TraverseCoordinationModelChildren(INObject coordinationModel, IModifierBase modifier)
        {
            // Only the first child of the search sets folder type is used. A model without one, a
            // folder whose children are null, or a folder with no children ends the walk with no
            // edits.
            var searchSetFolderChild = coordinationModel
                .Children?.FirstOrDefault(x => x.TypeId == _searchSetFolderType.Id);
            if (searchSetFolderChild == null)
                return;

            var searchSetFolder = _dataSource.GetObject(searchSetFolderChild.Value.ObjectId);
            if (searchSetFolder?.Children == null)
                return;

            var modelPartSearchSetIds = searchSetFolder.Children.Select(x => x.ObjectId).ToList();
            if (!modelPartSearchSetIds.Any())
                return;

            ChangeModelPartSearchSetTypeRecursively(modelPartSearchSetIds, modifier);
        }

        private void ChangeModelPartSearchSetTypeRecursively(IEnumerable<Guid> objectIds, IModifierBase modifier)
        {
            // Depth-first walk seeded with the folder's direct children: each popped object pushes
            // its children and is then checked, so objects at any depth are visited. Objects
            // without a search request attribute return early in ProcessSearchExpression, so
            // folders and search sets can share the walk.
            var stack = new Stack<INObject>(_dataSource.GetObjects(objectIds.ToArray()));
            while (stack.TryPop(out var folder))
            {
                foreach (var child in folder.Children)
                    stack.Push(_dataSource.GetObject(child.ObjectId));

                ProcessSearchExpression(_dataSource.GetObject(folder.Id), modifier);
            }
        }

        private void ProcessSearchExpression(INObject searchSet, IModifierBase modifier)
        {
            // A missing attribute, JSON that fails to deserialize, or a null state leaves the
            // object untouched.
            if (!searchSet.Attributes.TryGetValue(AttributeNames.SearchRequest, out var searchRaw))
                return;

            var serializer = new SearchSetSerializer();
            if (!serializer.TryDeserializeFromJson((string)searchRaw, out var state))
                return;

            if (state == null)
                return;
            
            // isModified is true when at least one condition was converted; only then is the state
            // serialized again and the attribute overwritten.
            SetDataTypeRecursively(state.RootGroup.Items, out var isModified);
            if (!isModified)
                return;

            var json = serializer.SerializeToJson(state);
            modifier.EditObject(searchSet.Id).SetAttribute(AttributeNames.SearchRequest, json);
        }

        private void SetDataTypeRecursively(IEnumerable<SearchSetStateItem> items, out bool isModified)
        {
            isModified = false;
            
            // Groups push their items onto the stack and each expression is handled on its own, so
            // the visiting order does not affect the result.
            var stack = new Stack<SearchSetStateItem>(items);
            while (stack.TryPop(out var item))
            {
                if (item is SearchSetExpressionState expressionState)
                { 
                    var category = expressionState.Category;
                    var field = expressionState.Field;

                    // All six checks must pass: a condition whose data type is not GUID is skipped
                    // even when its value text parses as a Guid.
                    if (!string.IsNullOrEmpty(category)
                        && !string.IsNullOrEmpty(field)
                        && category.Equals(PropertyNames.CommonPropertiesCategory)
                        && field.Equals(PropertyNames.ModelPartId)
                        && expressionState.DataType == PropertyDataType.GUID
                        && Guid.TryParse(expressionState.Value?.ToString(), out var objectId))
                    {
                        var modelPart = _dataSource.GetObject(objectId);
                        isModified = true;
                        expressionState.Field = PropertyNames.ModelPartName;
                        expressionState.DataType = PropertyDataType.Text;
                        // The condition becomes a text match on the part's name. If the id no
                        // longer resolves to an object, the value becomes an empty string and the
                        // condition still counts as modified.
                        expressionState.Value = modelPart != null ? modelPart.GetObjectName() : string.Empty;
                    }
                }
                else if (item is SearchSetGroupState groupState)
                {
                    foreach (var expressionOrGroupState in groupState.Items)
                        stack.Push(expressionOrGroupState);
                }
            }
        }
    }
}
