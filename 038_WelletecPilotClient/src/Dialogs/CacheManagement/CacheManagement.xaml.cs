/*
 * Hosts the cache management view and, when it unloads, asks its bound view model, if any, to stop
 * any running calculation.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    public partial class CacheManagement : UserControl
    {
        public CacheManagement()
        {
            InitializeComponent();
            Unloaded += (sender, e) => (DataContext as CacheManagementViewModel)?.StopCalculation();
        }
    }
}
