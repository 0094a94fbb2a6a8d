/*
 * Code-behind for a user control that loads its markup in the constructor and adds one dependency
 * property, AdditionalContent, which holds any object (null by default) so callers can set or bind
 * extra content for the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls
{
    public partial class NavigationControl : UserControl
    {
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            nameof(AdditionalContent), typeof(object), typeof(NavigationControl),
            new PropertyMetadata(null));

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        public NavigationControl()
        {
            InitializeComponent();
        }
    }
}
