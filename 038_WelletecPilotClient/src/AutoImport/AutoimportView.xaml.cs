/*
 * Code-behind for the auto-import window. It forwards the list view's current-parent and
 * selected-item changes into the AutoimportViewModel held in DataContext, and it persists the
 * window state and grid layout through SettingsSerializer. Settings are restored on Loaded and
 * saved on Closed, using the SerializableSetting properties and UniqueName. FillDefaultValues
 * supplies the grid layout to use when nothing has been stored. The list-view handlers are
 * detached again on Unloaded.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.AutoImport
{
    /// <summary>
    /// Interaction logic for AutoimportView.xaml
    /// </summary>
    public partial class AutoimportView : PureWindow, ISupportSettingsSerialization
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event works even when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler AfterClosed = (o, e) => { };
        public ImageSource AppIcon => ImageLoader.LoadIcon((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 16);

        /// <summary>
        /// Yields null if DataContext holds another type; the handlers below assume it is an
        /// AutoimportViewModel.
        /// </summary>
        private AutoimportViewModel ViewModel => DataContext as AutoimportViewModel;

        public bool RestoreLastFolder
        {
            get => listView.RestoreListViewStateFromXml;
            set => listView.RestoreListViewStateFromXml = value;
        }

        /// <summary>
        /// The stored grid layout is tagged with version 3; Convert below returns false for every
        /// version it is given.
        /// </summary>
        [SerializableSetting(Version = 3)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(layoutRoot); }
            set { GridInfoS.ApplyToGrid(layoutRoot, value); }
        }

        [SerializableSetting]
        public WindowStateS SavedState
        {
            get { return WindowStateS.GetWindowState(this); }
            set { WindowStateS.ApplyToWindow(this, value); }
        }


        public AutoimportView()
        {
            InitializeComponent();
            Loaded += AutoimportView_Loaded;
            Unloaded += AutoimportView_Unloaded;
            listView.CurrentParentChanged += OnCurrentParentChanged;
            listView.SelectedItemChanged += OnSelectedItemChanged;
            Closed += AutoimportView_Closed;
        }

        /// <summary>
        /// The view model is cleared before settings are saved, and AfterClosed fires last, once
        /// persistence is done.
        /// </summary>
        private void AutoimportView_Closed(object sender, EventArgs e)
        {
            ViewModel.Clear();
            SettingsSerializer.Current.Save(this);
            AfterClosed?.Invoke(this, EventArgs.Empty);
        }

        private void AutoimportView_Loaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void AutoimportView_Unloaded(object sender, RoutedEventArgs e)
        {
            // These unsubscribe the handlers attached in the constructor, so the list view no
            // longer forwards changes to this window's view model after unload.
            listView.CurrentParentChanged -= OnCurrentParentChanged;
            listView.SelectedItemChanged -= OnSelectedItemChanged;
        }

        private void OnSelectedItemChanged(object sender, NodeViewModelChangedEventArgs e)
        {
            ViewModel.SelectedItem = e.NewValue;
        }

        private void OnCurrentParentChanged(object sender, NodeViewModelChangedEventArgs e)
        {
            ViewModel.CurrentParent = e.NewValue;
        }
        
        public string UniqueName
        {
            get
            {
                // A constant name that identifies this window's saved settings.
                return "AutoimportDialogView";
            }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Only GridInfo receives a default, read from layoutRoot as the layout declares it.
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(layoutRoot));
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
