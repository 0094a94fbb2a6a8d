/*
 * Code-behind for merge settings. After loading, it queues the system font list to the view model
 * at render priority. When a radio button becomes checked, it copies that button's alignments into
 * the view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for MergeSettingsView.xaml
    /// </summary>
    public partial class MergeSettingsView
    {
        public MergeSettingsView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        internal MergeSettingsViewModel ViewModel
        {
            get { return DataContext as MergeSettingsViewModel; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Deferred to Render priority so font enumeration runs outside the Loaded handler. The
            // view model is checked inside the callback because DataContext may be unset.
            Dispatcher.RunAsync(() =>
            {
                List<FontFamily> systemFonts = Fonts.SystemFontFamilies.ToList();
                if (ViewModel != null)
                {
                    ViewModel.InitSystemFonts(systemFonts);
                }
            }, DispatcherPriority.Render);
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                if (radioButton.IsChecked.HasValue)
                {
                    // A button's own layout alignment is the value it stands for: a checked button
                    // aligned Right and Bottom sets both view model alignments to Right and
                    // Bottom.
                    if (radioButton.IsChecked.Value)
                    {
                        ViewModel.HorizontalAlignment = radioButton.HorizontalAlignment;
                        ViewModel.VerticalAlignment = radioButton.VerticalAlignment;
                    }
                }
            }
        }
    }
}
