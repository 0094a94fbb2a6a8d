/*
 * A model search property with a label for display and optional predefined values; an empty or
 * missing display name falls back to the field name, so ("Height", "Geometry", type) shows
 * "Height".
 */
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  public class SearchSetField : ModelSearchProperty
  {
    public string DisplayName { get; set; }
    public SearchSetFieldValuesSet PredefinedValues { get; set; }
    public bool IsPredefinedOptionsSet => PredefinedValues != null;

    public SearchSetField(string fieldName, string categoryName, PropertyDataType type, string displayName = null) : base(fieldName, categoryName, type)
    {
      DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : fieldName;
    }
  }
}
