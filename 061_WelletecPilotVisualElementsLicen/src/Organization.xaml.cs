/*
 * Code-behind that only loads the Organization view's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElementsLicense
{
  public partial class Organization 
  {
    public Organization()
    {
      InitializeComponent();
    }
  }
}
