/*
 * Migrates the saved search requests under a coordination model's search-set folder. Expressions
 * on the common-properties model part id field change their data type from String to Guid. Every
 * object below the folder is visited depth-first, and its search request attribute is
 * deserialized. Matching expressions inside nested groups are retyped, and only changed requests
 * are serialized back. All edits share one modifier, which is applied only if it holds changes.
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
    class ModelMetadataVersionUpdaterV13 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly INType _searchSetFolderType;
        private readonly INType _searchSetType;

        public ModelMetadataVersionUpdaterV13(IDataSource dataSource)
        {
            _dataSource = dataSource;
            _searchSetFolderType = _dataSource.GetType("bim_searchSetsFolder");
            _searchSetType = _dataSource.GetType("bim_searchSet");
        }

        public void Update(INObject coordinationModel)
        {
            var modifier = _dataSource.GetModifier();

            if (_searchSetFolderType == null || _searchSetType == null)
                return;

            TraverseCoordinationModelChildren(coordinationModel, modifier);

            if (modifier.AnyChanges())
                modifier.Apply();
        }

        private void TraverseCoordinationModelChildren(INObject coordinationModel, IModifierBase modifier)
        {
            // The child reference is a nullable value, so null means the model has no search-set
            // folder child, and reading .Value below is reached only after that check.
            var searchFolder = coordinationModel.Children?.FirstOrDefault(x => x.TypeId == _searchSetFolderType.Id);
            if (searchFolder == null)
            {
                return;
            }
            var folder = _dataSource.GetObject(searchFolder.Value.ObjectId);
            if (folder?.Children == null)
            {
                return;
            }
            var folderChildrenIds = folder.Children.Select(x => x.ObjectId).ToList();
            if (!folderChildrenIds.Any())
                return;

            ChangeModelPartSearchSetTypeRecursively(folderChildrenIds, modifier);
        }

        private void ChangeModelPartSearchSetTypeRecursively(IEnumerable<Guid> objectIds, IModifierBase modifier)
        {
            // Despite its name, this is a stack, so traversal is depth-first. Each popped object's
            // children are loaded and pushed before it is processed, so descendants at every depth
            // are visited.
            var queue = new Stack<INObject>(_dataSource.GetObjects(objectIds.ToArray()));
            while (queue.TryPop(out var searchSetFolderOrItsChild))
            {
                foreach (var searchSetOrSearchFolder in searchSetFolderOrItsChild.Children)
                {
                    queue.Push(_dataSource.GetObject(searchSetOrSearchFolder.ObjectId));
                }

                var searchSet = _dataSource.GetObject(searchSetFolderOrItsChild.Id);
                // Every visited object is passed on, folders included. Objects without a search
                // request attribute return at once.
                ProcessSearchExpression(searchSet, modifier);
            }
        }

        private void ProcessSearchExpression(INObject searchSet, IModifierBase modifier)
        {
            if (!searchSet.Attributes.TryGetValue(AttributeNames.SearchRequest, out var searchRequestString))
                return;

            var serializer = new SearchSetSerializer();  
            // A request that fails to deserialize, or that yields null, is left untouched.
            if(!serializer.TryDeserializeFromJson((string)searchRequestString, out var searchSetState))
                return;

            if (searchSetState == null)
                return;

            SetDataTypeRecursively(searchSetState.RootGroup.Items, out var isModified);
            if (!isModified) return;

            // The whole state is re-serialized and replaces the attribute, so other parts of the
            // request are rewritten as well.
            var serializedExpression = serializer.SerializeToJson(searchSetState);
            modifier.EditObject(searchSet.Id).SetAttribute(AttributeNames.SearchRequest, serializedExpression);
        }

        private void SetDataTypeRecursively(List<SearchSetStateItem> items, out bool isModified)
        {
            isModified = false;
            // Uses an explicit stack instead of recursion. Groups push their items, and matching
            // expressions are retyped in place. For example, a group holding a ModelPartId
            // expression typed String and another typed Guid changes only the first and sets
            // isModified to true.
            var queue = new Stack<SearchSetStateItem>(items);

            while (queue.TryPop(out var item))
            {
                switch (item)
                {
                    // Category and Field must be non-null before Equals is called; expressions
                    // that are not String or are on other fields stay as they are.
                    case SearchSetExpressionState { Category: not null, Field: not null } expression when expression.Category.Equals(PropertyNames.CommonPropertiesCategory)
                                                              && expression.Field.Equals(PropertyNames.ModelPartId)
                                                              && expression.DataType == PropertyDataType.String:
                        isModified = true;
                        expression.DataType = PropertyDataType.Guid;
                        break;
                    case SearchSetGroupState group:
                    {
                        foreach (var childItem in group.Items)
                        {
                            queue.Push(childItem);
                        }
                        break;
                    }
                }
            }
        }
    }
}
