/*
 * Subclasses ButtonEdit only to register its own default style key, so themes can style it
 * separately.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace Welletec.Pilot.Theme.Controls
{
    public class FilterEdit : ButtonEdit
    {
        static FilterEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterEdit), new FrameworkPropertyMetadata(typeof(FilterEdit)));
        }
    }
}
