/*
 * Attached properties that make a ButtonEdit act as an integer spin box. Setting Enable to true
 * hooks text, text-input, wheel, key and focus handlers and, if ShowButtons is true at that
 * moment, binds the left and right buttons to steps of -1 and +1 with minus and plus icons. The
 * handlers read Minimum, Maximum, AllowNull, SourceValue and SpinOnMouseWheel from the element on
 * each event, so those can change later, while ShowButtons is read only when Enable turns true.
 * With SourceValue at its default the text is the value and is clamped as it changes; any other
 * SourceValue is the number stepped from, and the text-change and focus-loss clamping is skipped.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Theme.Controls.SpinEdit
{
    public class ButtonEditSpinBehavior
    {
        public static readonly DependencyProperty ShowButtonsProperty =
             DependencyProperty.RegisterAttached("ShowButtons",
                 typeof(bool),
                 typeof(ButtonEditSpinBehavior),
                 new PropertyMetadata(true));

        public static void SetShowButtons(DependencyObject element, bool value)
        {
            element.SetValue(ShowButtonsProperty, value);
        }

        public static bool GetShowButtons(DependencyObject element)
        {
            return (bool)element.GetValue(ShowButtonsProperty);
        }


        public static readonly DependencyProperty SpinOnMouseWheelProperty =
             DependencyProperty.RegisterAttached("SpinOnMouseWheel",
                 typeof(bool),
                 typeof(ButtonEditSpinBehavior),
                 new PropertyMetadata(true));

        public static void SetSpinOnMouseWheel(DependencyObject element, bool value)
        {
            element.SetValue(SpinOnMouseWheelProperty, value);
        }

        public static bool GetSpinOnMouseWheel(DependencyObject element)
        {
            return (bool)element.GetValue(SpinOnMouseWheelProperty);
        }



        public static readonly DependencyProperty SourceValueProperty =
             DependencyProperty.RegisterAttached("SourceValue",
                 typeof(string),
                 typeof(ButtonEditSpinBehavior),
                 new PropertyMetadata(DEFAULT_SOURCE_VALUE));

        public static void SetSourceValue(DependencyObject element, string value)
        {
            element.SetValue(SourceValueProperty, value);
        }

        public static string GetSourceValue(DependencyObject element)
        {
            return (string)element.GetValue(SourceValueProperty);
        }


        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool),
                typeof(ButtonEditSpinBehavior), new PropertyMetadata(false, Enable));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }


        public static readonly DependencyProperty AllowNullProperty =
            DependencyProperty.RegisterAttached("AllowNull", typeof(bool),
                typeof(ButtonEditSpinBehavior), new PropertyMetadata(false));

        public static void SetAllowNull(DependencyObject element, bool value)
        {
            element.SetValue(AllowNullProperty, value);
        }

        public static bool GetAllowNull(DependencyObject element)
        {
            return (bool)element.GetValue(AllowNullProperty);
        }


        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.RegisterAttached("Maximum", typeof(int),
                typeof(ButtonEditSpinBehavior), new PropertyMetadata(int.MaxValue));

        public static void SetMaximum(DependencyObject element, int value)
        {
            element.SetValue(MaximumProperty, value);
        }

        public static int GetMaximum(DependencyObject element)
        {
            return (int)element.GetValue(MaximumProperty);
        }


        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.RegisterAttached("Minimum", typeof(int),
                typeof(ButtonEditSpinBehavior), new PropertyMetadata(0));

        public static void SetMinimum(DependencyObject element, int value)
        {
            element.SetValue(MinimumProperty, value);
        }

        public static int GetMinimum(DependencyObject element)
        {
            return (int)element.GetValue(MinimumProperty);
        }

        private static void Enable(DependencyObject sedner, DependencyPropertyChangedEventArgs e)
        {
            // Only a ButtonEdit reacts, and only to Enable becoming true; other elements and a
            // change to false are ignored.
            if (!(sedner is ButtonEdit buttonEdit) || e.NewValue as bool? != true)
            {
                return;
            }
            buttonEdit.TextChanged += TextChanged;
            buttonEdit.PreviewTextInput += PreviewTextInput;
            buttonEdit.PreviewMouseWheel += PreviewMouseWheel;
            buttonEdit.PreviewKeyDown += PreviewKeyDown;
            buttonEdit.LostKeyboardFocus += LostKeyboardFocus;
            if ((bool)buttonEdit.GetValue(ShowButtonsProperty))
            {
                buttonEdit.LeftCommand = new ActionCommand(p =>
                {
                    SpinValue(buttonEdit, -1);
                });
                buttonEdit.RightCommand = new ActionCommand(p =>
                {
                    SpinValue(buttonEdit, 1);
                });
                buttonEdit.LeftImageSource = Icons.Instance.MinusIcon;
                buttonEdit.RightImageSource = Icons.Instance.PlusIcon;
            }
            buttonEdit.HorizontalContentAlignment = HorizontalAlignment.Center;
        }

        private static void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var buttonEdit = (ButtonEdit)sender;
            if (!GetSpinOnMouseWheel(buttonEdit))
            {
                return;
            }
            // Only the sign of the wheel delta counts, so a delta of 240 still steps by one;
            // marking the event handled stops it routing further.
            var delta = (e.Delta > 0) ? 1 : -1; // Условный оператор
            SpinValue(buttonEdit, delta);
            e.Handled = true;
        }

        private static void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var buttonEdit = (ButtonEdit)sender;
            var direction = 0;
            switch (e.Key) // Выражение управления
            {
                case Key.Up:
                    direction = 1;
                    break;
                case Key.Down:
                    direction = -1;
                    break;
                // Keys other than Up and Down return unhandled, so normal editing is untouched.
                default:
                    return;
            }
            SpinValue(buttonEdit, direction);
            e.Handled = true;
        }

        /// <summary>
        /// Отвечает за увеличение\уменьшение svalue на единицу 
        /// </summary>
        /// <param name="buttonEdit"></param>
        /// <param name="spin"></param>
        private static void SpinValue(ButtonEdit buttonEdit, int spin)
        {
            var minimum = (int)buttonEdit.GetValue(MinimumProperty);
            var maximum = (int)buttonEdit.GetValue(MaximumProperty);
            var sourceValue = (string)buttonEdit.GetValue(SourceValueProperty);
            // The number to step from comes from SourceValue when one is set, otherwise from the
            // text.
            var val = sourceValue != DEFAULT_SOURCE_VALUE ? sourceValue : buttonEdit.Text;
            // Non-numeric text cancels the step, but empty or null text counts as 0 because
            // TryParse leaves svalue at 0, so Up on an empty box gives "1".
            if (!int.TryParse(val, out var svalue) && !string.IsNullOrEmpty(val))
            {
                return;
            }
            var nvalue = svalue + spin;
            // The limits only block steps that move further out of range, so a value already
            // outside can still move back: with Maximum 10 and text "15", -1 gives "14" while +1
            // is refused.
            if (nvalue > maximum && nvalue > svalue)
            {
                return;
            }
            if (nvalue < minimum && nvalue < svalue)
            {
                return;
            }
            // With the default SourceValue this assignment passes through TextChanged, which
            // clamps it again.
            buttonEdit.Text = nvalue.ToString();
        }

        private static void LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var buttonEdit = (ButtonEdit)sender;
            if ((string)buttonEdit.GetValue(SourceValueProperty) != DEFAULT_SOURCE_VALUE)
            {
                return;
            }
            var minimum = (int)buttonEdit.GetValue(MinimumProperty);
            // Text below Minimum is raised here rather than while typing, so with Minimum 10 the
            // user can type "1" on the way to "15".
            if (int.TryParse(buttonEdit.Text, out var value) && value < minimum)
            {
                buttonEdit.Text = minimum.ToString();
            }
        }

        private static void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only input whose last character is a digit gets through, so a minus sign or decimal
            // point is rejected and a negative number cannot be typed.
            if (!string.IsNullOrEmpty(e.Text) && char.IsDigit(e.Text, e.Text.Length - 1))
            {
                return;
            }
            e.Handled = true;
        }

        private static void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var buttonEdit = (ButtonEdit)sender;
            var sourceValue = (string)buttonEdit.GetValue(SourceValueProperty);
            if (sourceValue != DEFAULT_SOURCE_VALUE)
            {
                return;
            }
            // An emptied box gets null text when AllowNull is set, otherwise the Minimum text,
            // e.g. "0" with the default Minimum.
            if (string.IsNullOrEmpty(buttonEdit.Text))
            {
                var allowNull = (bool)buttonEdit.GetValue(AllowNullProperty);
                buttonEdit.Text = allowNull ? null : ((int)buttonEdit.GetValue(MinimumProperty)).ToString();
                e.Handled = true;
                return;
            }
            var minimum = (int)buttonEdit.GetValue(MinimumProperty);
            var maximum = (int)buttonEdit.GetValue(MaximumProperty);
            // Out-of-range text is replaced by the nearer limit, e.g. 250 with Maximum 100 becomes
            // "100" (text below Minimum is replaced once typing focus leaves the box), and the
            // accepted text is kept in Tag as the last good value.
            if (int.TryParse(buttonEdit.Text, out var value))
            {
                if (value < minimum && !buttonEdit.IsKeyboardFocusWithin)
                {
                    buttonEdit.Text = minimum.ToString();
                }
                if (value > maximum)
                {
                    buttonEdit.Text = maximum.ToString();
                }
                // Tag doubles as the last accepted text, so this behavior overwrites the element's
                // Tag.
                buttonEdit.Tag = buttonEdit.Text;
                return;
            }
            // Text that is not an int, such as pasted "abc" or a number past int.MaxValue, is
            // reverted to the last accepted text; if none was stored yet the box is emptied and
            // the empty-box rule above applies.
            buttonEdit.Text = buttonEdit.Tag as string;
        }

        /// <summary>
        /// Marker for no SourceValue set; each handler compares against it to choose between the
        /// text and SourceValue.
        /// </summary>
        private const string DEFAULT_SOURCE_VALUE = "-default";
    }
}
