/*
 * Holds the predefined values for one field name and data type; Values is a deferred LINQ ordering
 * by DisplayValue, so the source is re-read and re-sorted on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  public class SearchSetFieldValuesSet
  {
    public string FieldName { get; }
    public PropertyDataType FieldType { get; }
    public IEnumerable<SearchSetFieldValue> Values { get; }

    public SearchSetFieldValuesSet(string fieldName, PropertyDataType type, IEnumerable<SearchSetFieldValue> values)
    {
      FieldName = fieldName;
      FieldType = type;

      Values = values.OrderBy(x=>x.DisplayValue);
    }
  }
}
