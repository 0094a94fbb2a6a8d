/*
 * Code-behind for the search tab that listens to the view model's FocusRequested event and, when
 * it is raised, focuses the search box and selects its text. The subscription follows the
 * DataContext: on every context change the handler is removed from the old view model and added to
 * the new one, so a replaced model no longer moves focus.
 */
using Welletec.Pilot.XpsRender.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.Search
{
    /// <summary>
    /// Interaction logic for SearchTabView.xaml
    /// </summary>
    public partial class SearchTabView
    {
        public SearchTabView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var model = e.OldValue as SearchTabViewModel;
            if (model != null)
            {
                model.FocusRequested -= OnFocusRequested;
            }

            model = e.NewValue as SearchTabViewModel;
            if (model != null)
            {
                model.FocusRequested += OnFocusRequested;
            }
        }

        private void OnFocusRequested(object sender, System.EventArgs e)
        {
            // Queued at ContextIdle, so focusing runs only after higher-priority dispatcher work
            // such as layout and input has been processed.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                xSearchText.Focus();

                // The editable text box lives inside the control's template; if the template or
                // that part is missing, only the outer control keeps focus and no text is
                // selected.
                var textBox =
                  xSearchText.Template?.FindName("PART_EditableTextBox", xSearchText)
                  as TextBox;
                if (textBox == null)
                    return;

                Keyboard.Focus(textBox);
                textBox.SelectAll();
            }), DispatcherPriority.ContextIdle);
        }

        public SearchTabViewModel ViewModel
        {
            get { return DataContext as SearchTabViewModel; }
            set { DataContext = value; }
        }
    }
}
