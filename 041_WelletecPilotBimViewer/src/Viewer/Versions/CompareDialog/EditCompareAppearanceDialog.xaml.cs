/*
 * Code-behind that only builds the dialog's XAML-declared content through InitializeComponent.
 */
using System.Windows;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog
{
  public partial class EditCompareAppearanceDialog
  {
    public EditCompareAppearanceDialog()
    {
      InitializeComponent();
    }
  }
}
