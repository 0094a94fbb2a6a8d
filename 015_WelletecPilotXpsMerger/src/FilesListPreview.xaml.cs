/*
 * Code-behind for the files list tree. It saves and restores the tree's grid layout through
 * SettingsSerializer under "FilesListPreview". The layout is restored on Loaded and saved on
 * Unloaded and when dispatcher shutdown begins. It also pushes the tree's selected nodes into the
 * view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// Interaction logic for FilesListPreview.xaml
    /// </summary>
    public partial class FilesListPreview : ISupportSettingsSerialization
    {
        public FilesListPreview()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, d => d.SaveState());
        }

        public FilesListPreviewModelBase ViewModel
        {
            get { return DataContext as FilesListPreviewModelBase; }
        }

        #region GridInfo

        /// <summary>
        /// The getter snapshots the tree grid's current layout, and the setter applies a stored
        /// layout back to the same grid.
        /// </summary>
        [SerializableSetting(Version = 3)]
        public GridInfoS GridInfo
        {
            get
            {
                return GridInfoS.FromGrid(auidFilesListPreview);
            }

            set
            {
                GridInfoS.ApplyToGrid(auidFilesListPreview, value);
            }
        }

        #endregion

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        public string UniqueName
        {
            get { return "FilesListPreview"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Uses Add, so a dictionary that already holds "GridInfo" throws ArgumentException
            // here. This differs from the indexer assignment in EditView.
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(auidFilesListPreview));
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private void FilesListView_OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            // Events raised by any sender other than a TreeViewControl are ignored.
            var listView = sender as TreeViewControl;
            if (listView != null)
            {
                // OfType drops entries that are not NodeBase. SelectedNode gets the first
                // remaining node, or null when nothing is selected.
                var selectedFiles = listView.SelectedNodes.OfType<NodeBase>().ToList();
                ViewModel.SelectedNodes = selectedFiles;
                ViewModel.SelectedNode = selectedFiles.FirstOrDefault();
            }
        }
    }
}
