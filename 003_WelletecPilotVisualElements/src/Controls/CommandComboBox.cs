/*
 * Extends the WPF ComboBox with a bindable ICommand property and a Button template part. When the
 * template is applied, the button is located by name and gets keyboard focus whenever the mouse
 * enters it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Controls
{
    [TemplatePart(Name = COMMAND_BUTTON_PART_NAME)]
    public class CommandComboBox : ComboBox
    {
        public const string COMMAND_BUTTON_PART_NAME = "PART_Command_Button";

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox), new PropertyMetadata(null));
        
        static CommandComboBox()
        {
            // Makes WPF look up a default style keyed by this type instead of reusing the ComboBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandComboBox), new FrameworkPropertyMetadata(typeof(CommandComboBox)));
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private Button _button;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Requires the template to contain a Button named by COMMAND_BUTTON_PART_NAME.
            _button = (Button) Template.FindName(COMMAND_BUTTON_PART_NAME, this);
            _button.MouseEnter += ButtonOnMouseEnter;
        }

        /// <summary>
        /// Hovering moves keyboard focus to the button.
        /// </summary>
        private void ButtonOnMouseEnter(object sender, MouseEventArgs e)
        {
            ((Button) sender).Focus();
        }
    }
}
