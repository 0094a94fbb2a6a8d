/*
 * A TextBox with a button on each side of its template. Each button has an image, a command and a
 * command parameter, all stored as dependency properties. When the template is applied, the two
 * button parts are found by name and their clicks are routed through OnLeftButtonClick and
 * OnRightButtonClick. These raise the public LeftButtonClick and RightButtonClick events and then
 * put focus back in the text with everything selected. Releasing Enter runs at most one of the two
 * commands, chosen by OnEnterKeyPressedBehavior.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// OnApplyTemplate casts the left and right parts to Button and subscribes to them at once. A
    /// template that lacks either part, or that puts something other than a Button under that name,
    /// makes it throw.
    /// </summary>
    [TemplatePart(Name = LEFT_BUTTON_TEMPLATE_PART_NAME)]
    [TemplatePart(Name = RIGHT_BUTTON_TEMPLATE_PART_NAME)]
    [TemplatePart(Name = HINT_MESSAGE_TEMPLATE_PART_NAME)]
    public class ButtonEdit : TextBox
    {
        #region Constants
        /// <summary>
        /// OnApplyTemplate looks up the left and right names. Changing a value here needs the same
        /// change in every template that defines the part.
        /// </summary>
        public const string LEFT_BUTTON_TEMPLATE_PART_NAME = "PART_Left_Button";
        public const string RIGHT_BUTTON_TEMPLATE_PART_NAME = "PART_Right_Button";
        public const string TEXT_BOX_TEMPLATE_PART_NAME = "PART_TextBox";
        public const string HINT_MESSAGE_TEMPLATE_PART_NAME = "PART_HintMessage";
        #endregion

        #region DependencyProperty

        /// <summary>
        /// All of these are assigned in the static constructor. OnEnterKeyPressedBehavior defaults
        /// to None, IsHighlighted and KeepButtonsEnabled default to false, and the rest default to
        /// null.
        /// </summary>
        public static readonly DependencyProperty LeftImageSourceProperty;
        public static readonly DependencyProperty RightImageSourceProperty;
        public static readonly DependencyProperty LeftCommandProperty;
        public static readonly DependencyProperty LeftCommandParameterProperty;
        public static readonly DependencyProperty RightCommandProperty;
        public static readonly DependencyProperty RightCommandParameterProperty;
        public static readonly DependencyProperty HintMessageProperty;
        public static readonly DependencyProperty OnEnterKeyPressedBehaviorProperty;
        public static readonly DependencyProperty IsHighlightedProperty;
        public static readonly DependencyProperty KeepButtonsEnabledProperty;
        #endregion

        #region Properties

        public ImageSource LeftImageSource
        {
            get { return (ImageSource) GetValue(LeftImageSourceProperty); }
            set { SetValue(LeftImageSourceProperty, value); }
        }

        public ImageSource RightImageSource
        {
            get { return (ImageSource) GetValue(RightImageSourceProperty); }
            set { SetValue(RightImageSourceProperty, value); }
        }

        public ICommand LeftCommand
        {
            get { return (ICommand) GetValue(LeftCommandProperty); }
            set { SetValue(LeftCommandProperty, value); }
        }


        public object LeftCommandParameter
        {
            get { return (object) GetValue(LeftCommandParameterProperty); }
            set { SetValue(LeftCommandParameterProperty, value); }
        }

        public ICommand RightCommand
        {
            get { return (ICommand) GetValue(RightCommandProperty); }
            set { SetValue(RightCommandProperty, value); }
        }


        public object RightCommandParameter
        {
            get { return (object) GetValue(RightCommandParameterProperty); }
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

        /// <summary>
        /// OnKeyUp reads this on every Return release. With None, the default, Enter runs neither
        /// command.
        /// </summary>
        public ButtonEditOnEnterKeyPressedBehavior OnEnterKeyPressedBehavior
        {
            get { return (ButtonEditOnEnterKeyPressedBehavior) GetValue(OnEnterKeyPressedBehaviorProperty); }
            set { SetValue(OnEnterKeyPressedBehaviorProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool) GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the template button as sender, not this control, and before focus moves back
        /// to the text.
        /// </summary>
        public event EventHandler<RoutedEventArgs> RightButtonClick;

        public event EventHandler<RoutedEventArgs> LeftButtonClick;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers every property and points DefaultStyleKey at ButtonEdit, so the theme's
        /// ButtonEdit style is used instead of the TextBox one.
        /// </summary>
        static ButtonEdit()
        {
            LeftImageSourceProperty = DependencyProperty.Register("LeftImageSource", typeof(ImageSource),
                typeof(ButtonEdit), new PropertyMetadata());

            RightImageSourceProperty = DependencyProperty.Register("RightImageSource", typeof(ImageSource),
                typeof(ButtonEdit), new PropertyMetadata());

            LeftCommandProperty = DependencyProperty.Register("LeftCommand", typeof(ICommand), typeof(ButtonEdit),
                new PropertyMetadata());

            LeftCommandParameterProperty = DependencyProperty.Register("LeftCommandParameter", typeof(object), typeof(ButtonEdit),
                new PropertyMetadata());

            RightCommandProperty = DependencyProperty.Register("RightCommand", typeof(ICommand), typeof(ButtonEdit),
                new PropertyMetadata());

            RightCommandParameterProperty = DependencyProperty.Register("RightCommandParameter", typeof(object),
                typeof(ButtonEdit), new PropertyMetadata());

            HintMessageProperty = DependencyProperty.Register("HintMessage", typeof(string),
                typeof(ButtonEdit), new PropertyMetadata());

            OnEnterKeyPressedBehaviorProperty = DependencyProperty.Register("OnEnterKeyPressedBehavior",
                typeof(ButtonEditOnEnterKeyPressedBehavior),
                typeof(ButtonEdit),
                new PropertyMetadata(ButtonEditOnEnterKeyPressedBehavior.None));

            IsHighlightedProperty = DependencyProperty.Register("IsHighlighted",
                typeof(bool), typeof(ButtonEdit),
                new PropertyMetadata(false));

            KeepButtonsEnabledProperty = DependencyProperty.Register("KeepButtonsEnabled",
                typeof(bool), typeof(ButtonEdit),
                new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonEdit),
                new FrameworkPropertyMetadata(typeof(ButtonEdit)));


        }

        #endregion

        /// <summary>
        /// The base call comes first so TextBoxBase can hook its own template parts before the two
        /// buttons are wired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // ReSharper disable SuspiciousTypeConversion.Global
            ((Button)GetTemplateChild(LEFT_BUTTON_TEMPLATE_PART_NAME)).Click += OnLeftButtonClick;
            ((Button)GetTemplateChild(RIGHT_BUTTON_TEMPLATE_PART_NAME)).Click += OnRightButtonClick;
            // ReSharper restore SuspiciousTypeConversion.Global
        }
     
        /// <summary>
        /// The public event gets the original sender and arguments first. Focus and SelectAll then
        /// put the caret back in the box with all text selected, so typing right after a click
        /// replaces the text.
        /// </summary>
        private void OnRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (RightButtonClick != null)
            {
                RightButtonClick(sender, e);
            }           

            this.Focus();
            this.SelectAll();
        }

        /// <summary>
        /// Does the same as OnRightButtonClick, for the left template button and LeftButtonClick.
        /// </summary>
        private void OnLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if (LeftButtonClick != null)
            {
                LeftButtonClick(sender, e);
            }           

            this.Focus();
            this.SelectAll();
        }

        /// <summary>
        /// Acts on key release, after the base TextBox handling. OnEnterKeyPressedBehavior holds a
        /// single value, so at most one check can match. ExecuteRightCommand runs RightCommand with
        /// RightCommandParameter, and ExecuteLeftCommand runs the left pair. If the chosen command
        /// is null, the key press does nothing. Execute is called directly, without consulting
        /// CanExecute.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (e.Key == Key.Return)
            {
                if (OnEnterKeyPressedBehavior == ButtonEditOnEnterKeyPressedBehavior.ExecuteRightCommand
                    && RightCommand != null) RightCommand.Execute(RightCommandParameter);

                if (OnEnterKeyPressedBehavior == ButtonEditOnEnterKeyPressedBehavior.ExecuteLeftCommand
                    && LeftCommand != null) LeftCommand.Execute(LeftCommandParameter);
            }
        }
    }
}
