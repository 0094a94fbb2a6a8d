/*
 * Moves keyboard focus into the attached element once it loads. If IsFocused is true when the
 * behavior attaches, a Loaded handler finds a Control child through LayoutHelper and focuses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ObjectCard
{
    public class FocusChildBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty IsFocusedProperty =
          DependencyProperty.Register("IsFocused", typeof(bool), typeof(FocusChildBehavior), new PropertyMetadata(false));

        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            set { SetValue(IsFocusedProperty, value); }
        }

        protected override void OnAttached()
        {
            // IsFocused is read only here, so setting it after attaching adds no handler.
            if (!IsFocused)
            {
                return;
            }

            AssociatedObject.Loaded += (o, e) =>
            {
                var child = LayoutHelper.FindChildElementByType<Control>(AssociatedObject);
                // With no Control child found, focus stays where it was.
                if (child != null)
                {
                    child.Focus();
                }
            };
        }
    }
}
