/*
 * Marks every mouse-down on the attached element as handled, so ancestors listening only for
 * unhandled events never see it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class HandledMouseDownBehaviour : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.AssociatedObject.MouseDown += OnMouseDown;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

    }
}
