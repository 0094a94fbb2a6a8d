/*
 * Code-behind that only loads the products view's XAML markup.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElementsLicense
{
  public partial class ProductsView
  {
    public ProductsView()
    {
      InitializeComponent();
    }
  }
}
