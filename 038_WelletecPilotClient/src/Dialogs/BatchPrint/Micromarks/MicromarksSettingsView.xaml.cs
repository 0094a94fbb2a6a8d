/*
 * Code-behind for the micromark settings dialog that, once loaded, checks the position control
 * matching the view model's stored alignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    /// <summary>
    /// Логика взаимодействия для MicromarksSettingsView.xaml
    /// </summary>
    public partial class MicromarksSettingsView
    {
        public MicromarksSettingsView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private MicromarksSettingsViewModel ViewModel => DataContext as MicromarksSettingsViewModel;
        
        /// <summary>
        /// DataContext must already be a MicromarksSettingsViewModel when Loaded fires, since
        /// ViewModel is used without a null check. Each of the six alignments checks its own named
        /// control, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            switch (ViewModel.Alignment)
            {
                case MicromarkAlignment.LeftTop:
                    leftTop.IsChecked = true;
                    break;
                case MicromarkAlignment.CenterTop:
                    centerTop.IsChecked = true;
                    break;
                case MicromarkAlignment.RightTop:
                    rightTop.IsChecked = true;
                    break;
                case MicromarkAlignment.LeftBottom:
                    leftBottom.IsChecked = true;
                    break;
                case MicromarkAlignment.CenterBottom:
                    centerBottom.IsChecked = true;
                    break;
                case MicromarkAlignment.RightBottom:
                    rightBottom.IsChecked = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
         }
    }
}
