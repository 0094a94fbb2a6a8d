using System;
using System.Windows;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    /// <summary>
    /// The extensions explorer window over ExtensionsExplorerViewModel; the view model's watcher
    /// is disposed when the window closes.
    /// </summary>
    public partial class ExtensionsView : DialogWindow
    {
        public ExtensionsView()
        {
            InitializeComponent();
            Closed += (s, e) => (DataContext as IDisposable)?.Dispose();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
