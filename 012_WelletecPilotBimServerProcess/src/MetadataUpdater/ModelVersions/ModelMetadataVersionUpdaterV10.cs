/*
 * Version 10 step: builds search sets describing the two sides of each collision journal and links
 * them to the journal. Under the model's search sets folder it creates a "CollisionDetector"
 * folder, then for each journal a subfolder named after the journal. That subfolder holds a left
 * search set and, when needed, a right one. Each search set filters by model part id and, if the
 * journal lists IFC classes, by any of those classes. All creations and journal edits go into one
 * modifier that is applied once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions;

// Add search sets for collision journals
internal class ModelMetadataVersionUpdaterV10 : IModelMetadataVersionUpdater
{
    private readonly IDataSource _dataSource;
    private const string SEARCH_SET_TEMPLATE_NAME = "{0}";
    /// <summary>
    /// Used instead of the part name when the part object has no name attribute, with the part id
    /// filling the placeholder.
    /// </summary>
    private const string SEARCH_SET_TEMPLATE_NAME_DELETED = "Deleted model part '{0}'";
    /// <summary>
    /// Appended after the part name; for example, part "Walls" with classes IfcWall and IfcDoor
    /// gives "Walls, for types: 'IfcWall, IfcDoor'".
    /// </summary>
    private const string CLASSES_TEMPLATE_NAME = ", for types: '{0}'";

    public ModelMetadataVersionUpdaterV10(IDataSource dataSource)
    {
        _dataSource = dataSource;
    }

    public void Update(INObject coordinationModel)
    {
        AddSearchSetsForCollisionJournals(coordinationModel);
    }

    private void AddSearchSetsForCollisionJournals(INObject coordinationModel)
    {
        var serializer = new SearchSetSerializer();
        var searchFolderType = _dataSource.GetType(BimTypeNames.SearchSetsFolder);
        var searchSetType = _dataSource.GetType(BimTypeNames.SearchSet);
        var collisionJournalFolderType = _dataSource.GetType(BimTypeNames.ModelCheckerJournalsFolder);


        var searchSetFolderChild = coordinationModel.Children.FirstOrDefault(c => c.TypeId == searchFolderType.Id);
        var collisionJournalFolderChild = coordinationModel.Children.FirstOrDefault(c => c.TypeId == collisionJournalFolderType.Id);
        if (collisionJournalFolderChild == null)
            return;
        // Assumes the coordination model already has a search sets folder; a model without a
        // journals folder is skipped above.
        var collisionJournalFolder = _dataSource.GetObject(collisionJournalFolderChild.ObjectId);

        if (collisionJournalFolder == null)
            return;

        var collisionJournalIds = collisionJournalFolder.Children.Select(c => c.ObjectId).ToList();

        // Nothing is created when there are no journals. Past this point the "CollisionDetector"
        // folder is created even if every journal is later skipped.
        if (!collisionJournalIds.Any())
            return;

        var collisionJournals = _dataSource.GetObjects(collisionJournalIds.ToArray());

        var modifier = _dataSource.GetModifier();
        var mainFolderId = CreateSearchSetFolder(searchSetFolderChild.ObjectId, "CollisionDetector", modifier, searchFolderType.Id);

        foreach (var journal in collisionJournals)
        {
            var (leftPart, rightPart) = GetModelPartsIds(journal);
            // Journals whose part id attributes are missing or not parsable as Guids get no search
            // sets and keep their attributes unchanged.
            if(leftPart == Guid.Empty && rightPart == Guid.Empty)
                continue;
            var left = _dataSource.GetObject(leftPart);
            var right = _dataSource.GetObject(rightPart);
            var collisionName = ReadName(journal);

            // Subfolder names come from the journal name, or are empty if it is absent. Repeated
            // names give separate folders, since each has a new id.
            var subfolderId = CreateSearchSetFolder(mainFolderId, collisionName, modifier, searchFolderType.Id);
            var (leftClasses, rightClasses) = GetIfcClasses(journal);

            left.Attributes.TryGetValue(BimConstants.NameKey, out var leftName);
            var isLeftEqualsRight = leftPart == rightPart;
            // The sets serve only the comparison below, where order and repeats do not matter, so
            // classes "IfcWall;IfcDoor" and "IfcDoor;IfcWall" on the same part share one search
            // set.
            var leftClassesSet = new HashSet<string>(leftClasses);
            var rightClassesSet = new HashSet<string>(rightClasses);

            var classesTemplateLeft = leftClasses.Any() ? string.Format(CLASSES_TEMPLATE_NAME, string.Join(", ", leftClasses)) : string.Empty;
            var classesTemplateRight = rightClasses.Any() ? string.Format(CLASSES_TEMPLATE_NAME, string.Join(", ", rightClasses)) : string.Empty;

            var currentFolderStateName = leftName == null ? string.Format(SEARCH_SET_TEMPLATE_NAME_DELETED, $"{left.Id} ") : string.Format(SEARCH_SET_TEMPLATE_NAME, leftName.Value);
            var searchSetName = $"{currentFolderStateName}{classesTemplateLeft}";

            var searchSet = BuildSearchSet(leftPart, leftClasses);
            var leftSearchSetId = CreateSearchSet(subfolderId, searchSetName, serializer.SerializeToJson(searchSet),
                modifier, searchSetType.Id);
            // Both sides point to the left search set by default. A second set is created only
            // when the parts differ or their class sets differ.
            var rightSearchSetId = leftSearchSetId;
            if (!isLeftEqualsRight || !leftClassesSet.SetEquals(rightClassesSet)) // if right != left or left classes != right classes
            {
                right.Attributes.TryGetValue(BimConstants.NameKey, out var rightName);
                var committedFolderStateName = rightName == null ? string.Format(SEARCH_SET_TEMPLATE_NAME_DELETED, $"{right.Id}") : string.Format(SEARCH_SET_TEMPLATE_NAME, rightName.Value);
                var rightSearchSetName = committedFolderStateName + classesTemplateRight;
                var committedSearchSet = BuildSearchSet(rightPart, rightClasses);
                rightSearchSetId = CreateSearchSet(subfolderId, rightSearchSetName,
                    serializer.SerializeToJson(committedSearchSet), modifier, searchSetType.Id);
            }

            // The journal stores both ids; when one set is shared, the two attributes hold the
            // same id.
            modifier.EditObject(journal.Id)
                .SetAttribute(BimConstants.COLLISION_JOURNAL_LEFT_SEARCH_SET_ID_ATTRIBUTE, leftSearchSetId)
                .SetAttribute(BimConstants.COLLISION_JOURNAL_RIGHT_SEARCH_SET_ID_ATTRIBUTE, rightSearchSetId);
        }

        // One Apply commits every folder, search set and journal edit of this step together, and
        // it is not waited for here.
        modifier.Apply();
    }

    /// <summary>
    /// Builds an And expression: model part id equal to the given id and, when classes are given,
    /// an Or group with one type equality per class. With no classes the set matches the whole
    /// model part.
    /// </summary>
    private SearchSetState BuildSearchSet(Guid modelPartId, List<string> classes)
    {
        var searchSetBuilder = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And);
        var modelPartExpression = ModelSearchExpressionsBuilder.CreateBuilder();
        modelPartExpression.AddExpression(ModelProperty.ModelPartId.EqualTo(modelPartId));
        searchSetBuilder.AddExpressions(modelPartExpression);
        if (classes.Any())
        {
            var innerGroup = searchSetBuilder.NewGroup(SearchSetLogicalOperator.Or);
            foreach (var ifcClass in classes)
            {
                var classExpression = ModelSearchExpressionsBuilder.CreateBuilder();
                classExpression.AddExpression(ModelProperty.Type.EqualTo(ifcClass));
                innerGroup.AddExpressions(classExpression);
            }
        }

        return searchSetBuilder.Build();
    }

    /// <summary>
    /// Returns the name attribute cast to string, or an empty string when the attribute is missing.
    /// </summary>
    private string ReadName(INObject obj)
    {
        if (obj.Attributes.TryGetValue(BimConstants.NameKey, out var name))
        {
            return (string)name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Both attributes must exist and both must parse as Guids. Otherwise (Guid.Empty, Guid.Empty)
    /// is returned, which the caller treats as a skip.
    /// </summary>
    private (Guid leftModelPartId, Guid rightModelPartId) GetModelPartsIds(INObject obj)
    {
        if (obj.Attributes.TryGetValue(BimConstants.LEFT_MODEL_PART_ID_ATTRIBUTE, out var left) && obj.Attributes.TryGetValue(BimConstants.RIGHT_MODEL_PART_ID_ATTRIBUTE, out var right))
        {
            if (Guid.TryParse(left.ToString(), out var leftId) && Guid.TryParse(right.ToString(), out var rightId))
            {
                return (leftId, rightId);
            }
        }

        return (Guid.Empty, Guid.Empty);
    }

    /// <summary>
    /// If either class attribute is missing, both lists come back empty, so neither side is
    /// filtered by class.
    /// </summary>
    private (List<string> leftClasses, List<string> rightClasses) GetIfcClasses(INObject obj)
    {
        if(!obj.Attributes.TryGetValue(BimConstants.COLLISION_JOURNAL_FIRST_IFC_CLASSES_ATTRIBUTE, out var leftClasses)
           || !obj.Attributes.TryGetValue(BimConstants.COLLISION_JOURNAL_SECOND_IFC_CLASSES_ATTRIBUTE, out var rightClasses))
        {
            return (new List<string>(), new List<string>());
        }

        var left = GetIfcTypes(leftClasses);
        var right = GetIfcTypes(rightClasses);

        return (left, right);
    }

    /// <summary>
    /// Splits the value on ';' without trimming and keeps the order; a null or empty value gives an
    /// empty list.
    /// </summary>
    private List<string> GetIfcTypes(DValue ifcClasses)
    {
        var result = new List<string>();
        if (string.IsNullOrEmpty((string)ifcClasses))
        {
            return result;
        }

        var classes = ifcClasses.StrValue.Split(';');
        foreach (var ifcClass in classes)
        {
            result.Add(ifcClass);
        }

        return result;
    }

    /// <summary>
    /// Only queues the creation on the given modifier and returns the new id, so children can
    /// reference the folder before Apply.
    /// </summary>
    public Guid CreateSearchSetFolder(Guid parentId, string name, IModifier modifier, int typeId)
    {
        var folderId = Guid.NewGuid();
        modifier.CreateObject(folderId, parentId, typeId)
            .SetAttribute(BimConstants.NameKey, name);
        return folderId;
    }

    /// <summary>
    /// Queues a search set object carrying the name and the serialized JSON request. The returned
    /// id is later written into the journal's attributes.
    /// </summary>
    public Guid CreateSearchSet(Guid parentId, string name, string searchRequest, IModifier modifier, int typeId)
    {
        var folderId = Guid.NewGuid();
        modifier.CreateObject(folderId, parentId, typeId)
            .SetAttribute(BimConstants.NameKey, name)
            .SetAttribute(AttributeNames.SearchRequest, searchRequest);
            
        return folderId;
    }
}
