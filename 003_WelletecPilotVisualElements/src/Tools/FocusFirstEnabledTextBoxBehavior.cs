 /*
  * After the attached element loads, moves keyboard focus to the first enabled TextBox inside it,
  * as found by FindFirstEnabledElementByType. The lookup is queued through RunAsync on the
  * application dispatcher rather than run inside the Loaded handler.
  */
 using System.Windows;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class FocusFirstEnabledTextBoxBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Application.Current.Dispatcher.RunAsync(() =>
                {
                    var textBox = AssociatedObject.FindFirstEnabledElementByType<System.Windows.Controls.TextBox>();
                    // If no enabled TextBox exists, focus is left unchanged.
                    if (textBox != null)
                        textBox.Focus();
                });
        }

        protected override void OnDetaching()
        {
            // Unsubscribing here stops the focus logic from running after the behavior is removed.
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
        }
    }
}
