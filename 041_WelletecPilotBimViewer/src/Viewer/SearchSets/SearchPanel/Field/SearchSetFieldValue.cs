/*
 * Pairs a stored value with the text shown for it.
 */
namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field
{
  public class SearchSetFieldValue
  {
    public string DisplayValue { get; set; }

    public object Value { get; set; }
  }
}
