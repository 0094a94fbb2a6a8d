/*
 * A templated link control, styled by the theme style keyed to its type. It shows LinkContent and
 * carries a list of DelegateCommands and an automation name for its template. Each instance
 * creates its own RoutedCommand and binds it to SetPopupOpen, so executing that command with this
 * control or an element inside it as the target sets IsPopupOpen. IsPopupOpen is a plain property
 * that raises PropertyChanged so a template binding can follow it; this class only ever sets it to
 * true.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme.ColorScheme;
using System.Collections.Generic;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class CommnadPopupLinkControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isPopupOpen;

        public static readonly DependencyProperty ShowPopupCommandProperty =
            DependencyProperty.Register("ShowPopupCommand", typeof(RoutedCommand), typeof(CommnadPopupLinkControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// The default brush is created once from ColorScheme.ForegroundColor when the type loads,
        /// and every instance that does not set its own brush shares it.
        /// </summary>
        public static readonly DependencyProperty DefaultForegroundProperty =
           DependencyProperty.Register("DefaultForeground", typeof(Brush), typeof(CommnadPopupLinkControl),
                                       new PropertyMetadata(new SolidColorBrush(ColorScheme.ForegroundColor)));

        public static readonly DependencyProperty LinkContentProperty =
            DependencyProperty.Register("LinkContent", typeof(object), typeof(CommnadPopupLinkControl),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Null by default; nothing here reads the list.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty =
            DependencyProperty.Register("Commands", typeof(IList<DelegateCommand<object>>), typeof(CommnadPopupLinkControl),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty AutomationNameProperty =
            DependencyProperty.Register("AutomationName", typeof(string), typeof(CommnadPopupLinkControl),
                                        new PropertyMetadata(null));

        static CommnadPopupLinkControl()
        {
            // Makes WPF look up the default style keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CommnadPopupLinkControl),
                new FrameworkPropertyMetadata(typeof(CommnadPopupLinkControl)));
        }

        public CommnadPopupLinkControl()
        {
            ShowPopupCommand = new RoutedCommand();
            // The binding holds the command created on the line above; assigning ShowPopupCommand
            // later replaces the property but leaves this binding on the original command.
            this.CommandBindings.Add(new CommandBinding(ShowPopupCommand, SetPopupOpen));
        }

        public object LinkContent
        {
            get { return GetValue(LinkContentProperty); }
            set { SetValue(LinkContentProperty, value); }
        }

        public Brush DefaultForeground
        {
            get { return (Brush)GetValue(DefaultForegroundProperty); }
            set { SetValue(DefaultForegroundProperty, value); }
        }

        public IList<DelegateCommand<object>> Commands
        {
            get { return (IList<DelegateCommand<object>>)GetValue(CommandsProperty); }
            set { SetValue(CommandsProperty, value); }
        }

        public RoutedCommand ShowPopupCommand
        {
            get { return (RoutedCommand)GetValue(ShowPopupCommandProperty); }
            set { SetValue(ShowPopupCommandProperty, value); }
        }

        public string AutomationName
        {
            get { return (string)GetValue(AutomationNameProperty); }
            set { SetValue(AutomationNameProperty, value); }
        }

        /// <summary>
        /// This is not a dependency property, so changes are reported only through PropertyChanged,
        /// and every set raises the event even when the value is unchanged.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                _isPopupOpen = value;
                NotifyOfPropertyChange("IsPopupOpen");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyOfPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This only opens the popup; closing it is left to whatever writes false to IsPopupOpen.
        /// </summary>
        private void SetPopupOpen(object sender, RoutedEventArgs e)
        {
            IsPopupOpen = true;
        }
    }
}
