/*
 * A named category of search fields: SortingOrder orders the groups, IsDefault marks the
 * all-fields group, and ToString shows DisplayName.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  public class SearchSetFieldsGroup
  {
    public string Name { get; set; } // internal name
    public string DisplayName { get; set; }
    public int SortingOrder { get; set; }
    public List<SearchSetField> Fields { get; set; } = new List<SearchSetField>();
    public bool IsDefault { get; set; }

    public override string ToString()
    {
      return DisplayName;
    }
  }
}
