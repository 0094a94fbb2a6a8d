using System;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.SpinEdit
{
    /// <summary>
    /// Spin behaviour for a ButtonEdit holding a whole number: the minus and plus buttons, the
    /// mouse wheel and the Up and Down keys step the value by one through UpdateValue.
    /// </summary>
    public class LongEditBehavior : Behavior<ButtonEdit>
    {
        protected override void OnAttached()
        {
            var buttonEdit = AssociatedObject;
            buttonEdit.LeftCommand = new ActionCommand(p => UpdateValue(buttonEdit, v => v - 1));
            buttonEdit.RightCommand = new ActionCommand(p => UpdateValue(buttonEdit, v => v + 1));
            buttonEdit.LeftImageSource = Icons.Instance.MinusIcon;
            buttonEdit.RightImageSource = Icons.Instance.PlusIcon;
            buttonEdit.PreviewMouseWheel += OnPreviewMouseWheel;
            buttonEdit.PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
        }

        /// <summary>
        /// Applies func to the number in the text; text that is not a number is left as it is, and
        /// a negative result is not shown.
        /// </summary>
        protected virtual void UpdateValue(ButtonEdit buttonEdit, Func<long, long> func)
        {
            if (!long.TryParse(buttonEdit.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                return;
            }
            var result = func(value);
            if (result >= 0)
            {
                buttonEdit.Text = result.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var step = e.Delta > 0 ? 1 : -1;
            UpdateValue(AssociatedObject, v => v + step);
            e.Handled = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Up && e.Key != Key.Down)
            {
                return;
            }
            var step = e.Key == Key.Up ? 1 : -1;
            UpdateValue(AssociatedObject, v => v + step);
            e.Handled = true;
        }
    }
}
