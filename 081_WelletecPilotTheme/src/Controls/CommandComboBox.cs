/*
 * A ComboBox that carries a Command dependency property and expects a button part in its template.
 * The static constructor points the default style key at this type, so the theme's CommandComboBox
 * style is applied. Each time a template is applied, the button is looked up by name and given
 * keyboard focus whenever the mouse enters it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    [TemplatePart(Name = COMMAND_BUTTON_PART_NAME)]
    public class CommandComboBox : ComboBox
    {
        public const string COMMAND_BUTTON_PART_NAME = "PART_Command_Button";

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox),
                new PropertyMetadata(default(ICommand)));

        private Button _button;

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        static CommandComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandComboBox),
                new FrameworkPropertyMetadata(typeof(CommandComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a Button named PART_Command_Button. A missing part leaves
            // null and makes the subscription below throw, and a non-Button part makes the cast
            // throw.
            _button = (Button) Template.FindName(COMMAND_BUTTON_PART_NAME, this);
            _button.MouseEnter += ButtonOnMouseEnter;
        }

        private void ButtonOnMouseEnter(object sender, MouseEventArgs e)
        {
            ((Button) sender).Focus();
        }
    }
}
