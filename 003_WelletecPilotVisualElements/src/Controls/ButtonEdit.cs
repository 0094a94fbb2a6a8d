/*
 * A text box with a button on each side of its template: clicking either button puts focus back in
 * the text and selects all of it, and the Enter key can run the left or right command.
 * OnApplyTemplate finds the two button parts by name and wires both to one click handler. Setting
 * OnEnterKeyPressedBehavior runs a change callback that rebuilds the control's input bindings. It
 * creates a Return key binding whose command is bound to LeftCommand or RightCommand on this same
 * instance. The other properties hold images, commands, parameters, hint text and flags, with no
 * logic attached in this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// The attributes list the parts a template should provide; OnApplyTemplate needs both button
    /// parts.
    /// </summary>
    [TemplatePart(Name = LEFT_BUTTON_TEMPLATE_PART_NAME)]
    [TemplatePart(Name = RIGHT_BUTTON_TEMPLATE_PART_NAME)]
    [TemplatePart(Name = HINT_MESSAGE_TEMPLATE_PART_NAME)]
    public class ButtonEdit : TextBox
    {
        #region Constants

        /// <summary>
        /// A template element must carry one of these names for GetTemplateChild to find it.
        /// </summary>
        internal const string LEFT_BUTTON_TEMPLATE_PART_NAME = "PART_Left_Button";
        internal const string RIGHT_BUTTON_TEMPLATE_PART_NAME = "PART_Right_Button";
        internal const string TEXT_BOX_TEMPLATE_PART_NAME = "PART_TextBox";
        internal const string HINT_MESSAGE_TEMPLATE_PART_NAME = "PART_HintMessage";

        #endregion

        #region Dependency properties definitions

        /// <summary>
        /// Each of these properties has a null or false default and no change callback, so setting
        /// one runs no code in this class; only OnEnterKeyPressedBehavior reacts to changes.
        /// </summary>
        public static readonly DependencyProperty LeftImageSourceProperty =
            DependencyProperty.Register("LeftImageSource", typeof(ImageSource), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty RightImageSourceProperty =
            DependencyProperty.Register("RightImageSource", typeof(ImageSource), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftCommandProperty =
            DependencyProperty.Register("LeftCommand", typeof(ICommand), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty LeftCommandParameterProperty =
            DependencyProperty.Register("LeftCommandParameter", typeof(object), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty RightCommandProperty =
            DependencyProperty.Register("RightCommand", typeof(ICommand), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty RightCommandParameterProperty =
            DependencyProperty.Register("RightCommandParameter", typeof(object), typeof(ButtonEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty HintMessageProperty =
            DependencyProperty.Register("HintMessage", typeof(string), typeof(ButtonEdit), new PropertyMetadata(null));

        /// <summary>
        /// Changing this rebuilds the Enter key binding. The Enter key follows later changes of
        /// the matching command.
        /// </summary>
        public static readonly DependencyProperty OnEnterKeyPressedBehaviorProperty =
            DependencyProperty.Register(
                "OnEnterKeyPressedBehavior",
                typeof(ButtonEditOnEnterKeyPressedBehavior),
                typeof(ButtonEdit),
                new PropertyMetadata(ButtonEditOnEnterKeyPressedBehavior.None, OnEnterKeyPressedBehaviorChanged));

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register(
                "IsHighlighted",
                typeof(bool),
                typeof(ButtonEdit),
                new PropertyMetadata(false));

        public static readonly DependencyProperty KeepButtonsEnabledProperty = DependencyProperty.Register(
            "KeepButtonsEnabled", typeof (bool), typeof (ButtonEdit), new PropertyMetadata(false));

        #endregion

        #region Dependency properties

        public ImageSource LeftImageSource
        {
            get { return (ImageSource)GetValue(LeftImageSourceProperty); }
            set { SetValue(LeftImageSourceProperty, value); }
        }

        public ImageSource RightImageSource
        {
            get { return (ImageSource)GetValue(RightImageSourceProperty); }
            set { SetValue(RightImageSourceProperty, value); }
        }

        public ICommand LeftCommand
        {
            get { return (ICommand)GetValue(LeftCommandProperty); }
            set { SetValue(LeftCommandProperty, value); }
        }

        public object LeftCommandParameter
        {
            get { return GetValue(LeftCommandParameterProperty); }
            set { SetValue(LeftCommandParameterProperty, value); }
        }

        public ICommand RightCommand
        {
            get { return (ICommand)GetValue(RightCommandProperty); }
            set { SetValue(RightCommandProperty, value); }
        }

        public object RightCommandParameter
        {
            get { return GetValue(RightCommandParameterProperty); }
            set { SetValue(RightCommandParameterProperty, value); }
        }

        public bool KeepButtonsEnabled
        {
            get { return (bool) GetValue(KeepButtonsEnabledProperty); }
            set { SetValue(KeepButtonsEnabledProperty, value); }
        }

        public string HintMessage
        {
            get { return (string)GetValue(HintMessageProperty); }
            set { SetValue(HintMessageProperty, value); }
        }

        public ButtonEditOnEnterKeyPressedBehavior OnEnterKeyPressedBehavior
        {
            get { return (ButtonEditOnEnterKeyPressedBehavior)GetValue(OnEnterKeyPressedBehaviorProperty); }
            set { SetValue(OnEnterKeyPressedBehaviorProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style keyed by ButtonEdit
        /// instead of the TextBox style, so the template with the named parts comes from that
        /// style.
        /// </summary>
        static ButtonEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonEdit), new FrameworkPropertyMetadata(typeof(ButtonEdit)));
        }

        #endregion

        #region Protected/internal methods

        /// <summary>
        /// Both button parts must exist in the applied template and be Buttons, because the results
        /// are cast and subscribed to without checks. If the template is applied again, the new
        /// buttons are wired the same way.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var leftButton = (Button)GetTemplateChild(LEFT_BUTTON_TEMPLATE_PART_NAME);
            leftButton.Click += OnButtonClick;
            var rightButton = (Button)GetTemplateChild(RIGHT_BUTTON_TEMPLATE_PART_NAME);
            rightButton.Click += OnButtonClick;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Both buttons share this handler. After a click it moves keyboard focus back to the text
        /// and selects all of it, so typing replaces the content. It does not run LeftCommand or
        /// RightCommand itself.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            Focus();
            SelectAll();
        }

        /// <summary>
        /// This static callback comes from the property metadata. WPF calls it only when the value
        /// actually changes, so the default None never reaches it and no Enter binding exists until
        /// another value is set.
        /// </summary>
        private static void OnEnterKeyPressedBehaviorChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonEdit = (ButtonEdit)d;
            buttonEdit.OnEnterKeyPressedBehaviorChanged((ButtonEditOnEnterKeyPressedBehavior)e.NewValue);
        }

        private void OnEnterKeyPressedBehaviorChanged(ButtonEditOnEnterKeyPressedBehavior newBehavior)
        {
            // Clearing first keeps at most one Enter binding, and it also removes any other input
            // bindings on this control. With None nothing is added back, so Enter gets the
            // ordinary TextBox handling.
            this.InputBindings.Clear();

            if (newBehavior == ButtonEditOnEnterKeyPressedBehavior.ExecuteLeftCommand)
            {
                // The KeyBinding follows the LeftCommand property, so a later LeftCommand change
                // takes effect at once.
                this.InputBindings.Add(CreateEnterKeyBinding("LeftCommand"));
            }

            // For example, switching from ExecuteLeftCommand to ExecuteRightCommand clears the
            // left binding and adds one bound to RightCommand.
            if (newBehavior == ButtonEditOnEnterKeyPressedBehavior.ExecuteRightCommand)
            {
                this.InputBindings.Add(CreateEnterKeyBinding("RightCommand"));
            }
        }

        /// <summary>
        /// Builds a binding for a bare Return press with no modifiers. Its Command is bound by path
        /// to the named property of this control rather than copied from it, so a command that is
        /// null now and set later still takes effect.
        /// </summary>
        private KeyBinding CreateEnterKeyBinding(string commandPropertyName)
        {
            var keyBinding = new KeyBinding { Key = Key.Return, Modifiers = ModifierKeys.None };
            BindingOperations.SetBinding(keyBinding, InputBinding.CommandProperty,
                new Binding(commandPropertyName) { Source = this });
            return keyBinding;
        }

        #endregion
    }
}
