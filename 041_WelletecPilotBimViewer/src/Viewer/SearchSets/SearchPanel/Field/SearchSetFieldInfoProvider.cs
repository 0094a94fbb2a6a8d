/*
 * Indexes the fields of all model parts for the search panel, and must be fed by UpdateModelFields
 * before lookups return anything. Fields are first merged by name across all parts, then grouped
 * by category, and a synthetic "<any>" category is added that holds one category-less field per
 * distinct name and data type. Lookups with an empty category name go to that default category;
 * lookups with a named category go through the merged fields for that name. The dictionaries are
 * rebuilt and replaced on each update.
 */
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  public class SearchSetFieldInfoProvider : ISearchSetFieldsInfoProvider
  {
    /// <summary>
    /// Field name mapped to the distinct fields with that name across all parts, which may differ
    /// in category or data type.
    /// </summary>
    Dictionary<string, List<SearchSetField>> _mergedFields = new Dictionary<string, List<SearchSetField>>();
    /// <summary>
    /// Category name mapped to its group; after an update this also holds the default group under
    /// DEFAULT_CATEGORY_NAME.
    /// </summary>
    Dictionary<string, SearchSetFieldsGroup> _categories = new Dictionary<string, SearchSetFieldsGroup>();

    private const string DEFAULT_CATEGORY_NAME = "<any>";
    public const int MAX_PRIORITY = 1000; // max order of 'default' category. Set 1000 to be last of the list


    public void UpdateModelFields(IDictionary<Guid, SearchSetField[]> fieldsByModelParts)
    {
      // A fresh dictionary is built, so categories from an earlier update do not survive.
      var categories = new Dictionary<string, SearchSetFieldsGroup>();

      _mergedFields = MergeFieldsFromAllModelParts(fieldsByModelParts);

      // Map all fields to categories.
      // Note, this code assumes that all available categories (incl. not visible ones if filtering is applied by caller)..
      // .. are sent by client
      foreach (var pair in _mergedFields)
      {
        foreach (var field in pair.Value.ToArray())
        {
          var categoryName = field.CategoryName;
          // Fields with no category get no category group, but they stay in the merged fields and
          // in the default category.
          if (string.IsNullOrEmpty(categoryName))
            continue;

          // The first field seen in a category creates its group; later fields in that category
          // are appended.
          if (!categories.TryGetValue(categoryName, out var categoryFields))
          {
            categoryFields = new SearchSetFieldsGroup
            {
              DisplayName = categoryName,
              Name = categoryName,
              Fields = new List<SearchSetField> { field }
            };
            categories[categoryName] = categoryFields;
            continue;
          }

          categoryFields.Fields.Add(field);
        }
      }
      
      // Add default all-inclusive category
      AddDefaultCategory(categories);
      _categories = categories;
    }

    /// <summary>
    /// Returns the categories of the fields with this name and exact data type; an unknown name
    /// gives an empty list.
    /// </summary>
    public List<string> GetCategoriesForField(string fieldName, PropertyDataType fieldType)
    {
      if (!_mergedFields.TryGetValue(fieldName, out var fields))
      {
        return new List<string>();
      }


      return fields
        .Where(x => x.DataType == fieldType)
        .Select(x => x.CategoryName)
        .ToList();
    }

    public SearchSetField GetField(string categoryName, string fieldName, PropertyDataType? dataType = null)
    {
      if (categoryName == null) { throw new ArgumentNullException(nameof(categoryName)); }
      if (fieldName == null) { throw new ArgumentNullException(nameof(fieldName)); }

      // A null name throws, while an empty name returns null.
      if (string.IsNullOrEmpty(fieldName)) // this is a 'new' row, not initialized row
      {
        return null;
      }

      // An empty category looks in the default group; without a data type, the first field with
      // that name is returned, whatever its type.
      if (categoryName.Equals(string.Empty))
      {
        if (!_categories.TryGetValue(DEFAULT_CATEGORY_NAME, out var allCategories))
        {
          return null;
        }
        if (dataType.HasValue)
        {
          return allCategories.Fields.FirstOrDefault(x => x.Name.Equals(fieldName) && x.DataType == dataType.Value);
        }
        else
        {
          return allCategories.Fields.FirstOrDefault(x => x.Name.Equals(fieldName));
        }
      }
      else
      {
        if (!_mergedFields.TryGetValue(fieldName, out var fields))
        {
          return null;
        }

        // A named category requires a data type, but this is checked only after the name is found;
        // an unknown name returns null first.
        if (!dataType.HasValue) { throw new ArgumentNullException(nameof(dataType)); }

        // ModelPartId is matched by name alone.
        if (fieldName == PropertyNames.ModelPartId)
        {
          return fields.FirstOrDefault(x => x.Name.Equals(fieldName)); // 'ModelPartId' hasn't category and type
        }

        return fields.FirstOrDefault(x => x.CategoryName.Equals(categoryName) && x.DataType == dataType.Value);
      }
    }

    /// <summary>
    /// Unlike GetField, an empty field name throws here. An empty category returns the
    /// default-group entries, one per data type.
    /// </summary>
    public List<SearchSetField> GetFieldsForCategory(string categoryName, string fieldName)
    {
      if (categoryName == null) { throw new ArgumentNullException(nameof(categoryName)); }

      if (string.IsNullOrEmpty(fieldName)) { throw new ArgumentNullException(nameof(fieldName)); }

      if (categoryName.Equals(string.Empty))
      {
        if (!_categories.TryGetValue(DEFAULT_CATEGORY_NAME, out var allCategories))
        {
          return new List<SearchSetField>();
        }

        return allCategories.Fields.Where(x => x.Name.Equals(fieldName)).ToList();
      }
      else
      {
        if (!_mergedFields.TryGetValue(fieldName, out var fields))
        {
          return new List<SearchSetField>();
        }

        return fields.Where(x => x.CategoryName.Equals(categoryName)).ToList();
      }
    }

    /// <summary>
    /// Returns a category which has given name, null - if category not founded
    /// </summary>
    public SearchSetFieldsGroup GetGroup(string groupName)
    {
      if (string.IsNullOrEmpty(groupName))
        return null;

      if (_categories.TryGetValue(groupName, out var required))
        return required;

      return null;
    }

    public IEnumerable<SearchSetFieldsGroup> GetAllFieldsGroups()
    {
      return _categories.Values;
    }

    /// <summary>
    /// The default group has one category-less field for each name and distinct data type, taken in
    /// name order; for example, "Height" seen as Double in one part and String in another gives two
    /// entries. Its SortingOrder of MAX_PRIORITY places it after the other groups.
    /// </summary>
    private void AddDefaultCategory(IDictionary<string, SearchSetFieldsGroup> categories)
    {
      var defaultCategory = new SearchSetFieldsGroup
      {
        Name = DEFAULT_CATEGORY_NAME,
        DisplayName = Resources.SearchPanelCategoryAll,
        SortingOrder = MAX_PRIORITY,
        Fields = new List<SearchSetField>(),
        IsDefault = true
      };

      categories[DEFAULT_CATEGORY_NAME] = defaultCategory;

      foreach (var pair in _mergedFields.OrderBy(x => x.Key))
      {
        foreach (var dataType in pair.Value.Select(x => x.DataType).Distinct())
        {
          defaultCategory.Fields.Add(new SearchSetField(pair.Key, string.Empty, dataType));
        }
      }
    }

    /// <summary>
    /// Groups all fields from every part by name, then by name and category; within each of those
    /// groups, Distinct drops entries that compare equal under the field type's equality.
    /// </summary>
    private Dictionary<string, List<SearchSetField>> MergeFieldsFromAllModelParts(IDictionary<Guid, SearchSetField[]> modelParts)
    {
      //group all properties by 'field/property name' in all model parts
      var fieldsGroupedByName = modelParts
        .SelectMany(x => x.Value)
        .GroupBy(x => x.Name);

      // unique property name -> set of properties
      return fieldsGroupedByName.ToDictionary(x => x.Key, y => y
        .GroupBy(x => (x.Name, x.CategoryName)) // for property with the same name remove duplicates
        .SelectMany(z => z.Distinct()) // remove duplications group by + Type
        .ToList());
    }
  }
}
