/*
 * Asks the search service for the search properties of each model part and maps each one to a
 * SearchSetField. Any predefined value set registered for a field's name is attached during that
 * mapping, so registration has to happen before GetModelPartFields for the values to appear. Sets
 * are matched by name only; the stored type is not used to match fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  /// <summary>
  /// Class is responsible for loading available fields (properties) of model parts from the search service
  /// </summary>
  public class SearchSetFieldsReader : ISearchSetModelFieldsReader
  {
    private readonly IModelSearchService _searchService;
    /// <summary>
    /// Keyed by field name alone, so one set applies to every field with that name, whatever its
    /// category or type.
    /// </summary>
    private readonly Dictionary<string, SearchSetFieldValuesSet> _predefinedValues = new Dictionary<string,SearchSetFieldValuesSet>();

    public SearchSetFieldsReader(IModelSearchService searchService)
    {
      _searchService = searchService;
    }

    public IDictionary<Guid, SearchSetField[]> GetModelPartFields(IEnumerable<Guid> modelPartIds)
    {
      var fieldsByModelPart = new Dictionary<Guid, SearchSetField[]>();

      var searchPropertiesByModelParts = _searchService.GetSearchPropertiesByModelParts(modelPartIds);
      foreach (var pair in searchPropertiesByModelParts)
      {
        var modelPartId = pair.Key;
        var properties = pair.Value;
        var fields = MapToFields(properties);

        // Dictionary Add throws if the same model part id comes back twice.
        fieldsByModelPart.Add(modelPartId, fields.ToArray());
      }

      return fieldsByModelPart;
    }

    public void SetPredefinedValuesForField(string fieldName, PropertyDataType fieldType, IEnumerable<SearchSetFieldValue> values)
    {
      // A second registration for the same name throws instead of replacing the first.
      if (_predefinedValues.ContainsKey(fieldName))
      {
        throw new ArgumentException($"'Predefined values for field '{fieldName}' are already exist");
      }

      _predefinedValues[fieldName] = new SearchSetFieldValuesSet(fieldName, fieldType, values);
    }

    private List<SearchSetField> MapToFields(IEnumerable<ModelSearchProperty> properties)
    {
      var fields = new List<SearchSetField>();

      foreach (var property in properties)
      {
        var field = new SearchSetField(property.Name, property.CategoryName, property.DataType);

        // The same set instance is shared by all fields that have this name.
        if (_predefinedValues.TryGetValue(field.Name, out var predefinedValues))
        {
          field.PredefinedValues = predefinedValues;
        }

        fields.Add(field);
      }

      return fields;
    }
  }
}
