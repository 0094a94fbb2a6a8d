/*
 * Code-behind that exposes the chosen CommercialType as the LicenseType dependency property for
 * bindings; the CLR wrapper only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.VisualElementsLicense
{
  public partial class LicenseTypeVIew 
  {
    public LicenseTypeVIew()
    {
      InitializeComponent();
    }

    public CommercialType LicenseType
    {
      get => (CommercialType) GetValue(LicenseTypeProperty);
      set => SetValue(LicenseTypeProperty, value);
    }

    /// <summary>
    /// Registered as "LicenseType", defaulting to CommercialType's zero member.
    /// </summary>
    public static readonly DependencyProperty LicenseTypeProperty
      = DependencyProperty.Register("LicenseType", typeof(CommercialType), typeof(LicenseTypeVIew), new PropertyMetadata(default(CommercialType)));
  }
}
