/*
 * A lookless link control whose look comes from the default style found for its own type. It
 * exposes the link content, a foreground brush, a list of commands and an automation name for that
 * style to use. Each instance owns a routed command, ShowPopupCommand, which the constructor binds
 * to a handler that sets IsPopupOpen to true. IsPopupOpen reports its changes through
 * INotifyPropertyChanged rather than as a dependency property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls
{
    public class CommnadPopupLinkControl : Control, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ShowPopupCommandProperty = DependencyProperty.Register("ShowPopupCommand", typeof(RoutedCommand), typeof(CommnadPopupLinkControl), new PropertyMetadata(null));
        /// <summary>
        /// The default brush is created once, when the property is registered, so every control
        /// that does not set DefaultForeground shares that one brush instance.
        /// </summary>
        public static readonly DependencyProperty DefaultForegroundProperty = DependencyProperty.Register("DefaultForeground", typeof(Brush), typeof(CommnadPopupLinkControl), new PropertyMetadata(new SolidColorBrush(ColorScheme.ForegroundColor)));
        public static readonly DependencyProperty LinkContentProperty = DependencyProperty.Register("LinkContent", typeof(object), typeof(CommnadPopupLinkControl), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandsProperty = DependencyProperty.Register(nameof(Commands), typeof(IList<DelegateCommand<object>>), typeof(CommnadPopupLinkControl), new PropertyMetadata(null));
        public static readonly DependencyProperty AutomationNameProperty = DependencyProperty.Register(nameof(AutomationName), typeof(string), typeof(CommnadPopupLinkControl), new PropertyMetadata(null));

        /// <summary>
        /// This is a plain backing field, not a dependency property, so bindings learn of changes
        /// only through the PropertyChanged event that the IsPopupOpen setter raises.
        /// </summary>
        private bool _isPopupOpen;

        static CommnadPopupLinkControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommnadPopupLinkControl), new FrameworkPropertyMetadata(typeof(CommnadPopupLinkControl)));
        }

        public CommnadPopupLinkControl()
        {
            // Each instance creates its own command and binds it at once. The binding holds this
            // command object, so a different command assigned to ShowPopupCommand afterwards is
            // not handled by this control.
            ShowPopupCommand = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(ShowPopupCommand, SetPopupOpen));
        }

        public object LinkContent
        {
            get => GetValue(LinkContentProperty);
            set => SetValue(LinkContentProperty, value);
        }

        public Brush DefaultForeground
        {
            get => (Brush)GetValue(DefaultForegroundProperty);
            set => SetValue(DefaultForegroundProperty, value);
        }

        public IList<DelegateCommand<object>> Commands
        {
            get => (IList<DelegateCommand<object>>)GetValue(CommandsProperty);
            set => SetValue(CommandsProperty, value);
        }

        public RoutedCommand ShowPopupCommand
        {
            get => (RoutedCommand)GetValue(ShowPopupCommandProperty);
            set => SetValue(ShowPopupCommandProperty, value);
        }

        public string AutomationName
        {
            get => (string)GetValue(AutomationNameProperty);
            set => SetValue(AutomationNameProperty, value);
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            // The setter raises PropertyChanged even when the value is unchanged. Within this
            // class only SetPopupOpen writes the property, and it always writes true.
            set
            {
                _isPopupOpen = value;
                NotifyOfPropertyChange(nameof(IsPopupOpen));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This is the executed handler for ShowPopupCommand. It opens the popup whatever the
        /// command parameter is, once the command reaches this control.
        /// </summary>
        private void SetPopupOpen(object sender, RoutedEventArgs e)
        {
            IsPopupOpen = true;
        }
    }
}
