/*
 * Hosts a tab's view by copying whatever view model is assigned into its DataContext. It also
 * defines a behavior that ties an element's keyboard-cue display to the main window's. That
 * behavior reads WPF's non-public cue property by reflection, once per type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Welletec.Pilot.Theme.Controls;
using System.Windows.Media.Effects;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Interaction logic for TabView.xaml
    /// </summary>
    public partial class TabView
    {        
        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel", typeof(TabViewModel), typeof(TabView),
           new PropertyMetadata(null, OnViewModelChanged));

        public TabView()
        {
            InitializeComponent();
        }

        internal TabViewModel ViewModel
        {
            get { return (TabViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Runs on every change of ViewModel. XAML bindings inside the view then resolve against
        /// the new model, and a null value clears the DataContext.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TabView)d).DataContext = e.NewValue;
        }
    }

    public class FixKeyboardCuesBehavior : Microsoft.Xaml.Behaviors.Behavior<UIElement>
    {
        public static readonly DependencyProperty ShowKeyboardCuesProperty;

        static FixKeyboardCuesBehavior()
        {
            // KeyboardNavigation does not expose ShowKeyboardCuesProperty publicly, so it is
            // looked up by reflection. If the lookup finds nothing, the field stays null.
            var fieldInfo = typeof(System.Windows.Input.KeyboardNavigation)
                .GetField("ShowKeyboardCuesProperty", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (fieldInfo != null)
            {
                ShowKeyboardCuesProperty = (DependencyProperty)fieldInfo.GetValue(null);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            var window = System.Windows.Application.Current.MainWindow;
            // With no main window at attach time, nothing is bound, and the behavior does not try
            // again later.
            if (window == null)
            {
                return;
            }

            // Binding to the window's attached ShowKeyboardCues value makes the element show or
            // hide access-key cues together with the window.
            BindingOperations.SetBinding(AssociatedObject, ShowKeyboardCuesProperty, new System.Windows.Data.Binding("(KeyboardNavigation.ShowKeyboardCues)")
            {
                Source = window
            });
        }
    }
}
