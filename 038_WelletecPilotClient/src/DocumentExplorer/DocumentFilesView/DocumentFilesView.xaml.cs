/*
 * Code-behind for a grid of document files. It keeps the grid's column layout across sessions
 * through SettingsSerializer, restoring it when the view loads and saving it when the view unloads
 * or the dispatcher shuts down. It also passes the grid's selection and context-menu requests to
 * the DocumentFilesViewModelBase found in DataContext. Both of those calls are queued through
 * Dispatcher.RunAsync, and nothing happens while DataContext holds another type.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    /// <summary>
    /// Interaction logic for DocumentFilesView.xaml
    /// </summary>
    public partial class DocumentFilesView : ISupportSettingsSerialization
    {
        public DocumentFilesView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Saving on dispatcher shutdown as well covers a view that is still loaded when the
            // application closes.
            Dispatcher.SubscribeShutdownStarted( this, o =>
            {
                o.SaveState();
            } );

            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            SettingsSerializer.Current.Restore( this );
        }

        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            SaveState();
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save( this );
        }

        /// <summary>
        /// Kept on this computer. A version mismatch goes to Convert, which returns false.
        /// </summary>
        [SerializableSetting( StoreKind.Session, Version = 1 )]
        public GridLayoutInfoS GridLayout
        {
            // The serializer reads and writes the layout through this property, so the stored
            // value always mirrors documentFilesDataGrid.
            get { return GridLayoutInfoS.FromDataGrid( documentFilesDataGrid ); }
            set { GridLayoutInfoS.ApplyToDataGrid( documentFilesDataGrid, value ); }
        }

        public DocumentFilesViewModelBase ViewModelBase => DataContext as DocumentFilesViewModelBase;

        private void OnListContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            // Without a view model the menu is left exactly as it was.
            if ( ViewModelBase == null )
            {
                return;
            }

            ContextMenu menu = ( (FrameworkElement)sender ).ContextMenu;
            menu.SetValue( ContextMenuEx.NoItemsTextProperty, Welletec.Pilot.VisualElements.Properties.Resources.NoCommandsToDisplay );

            var builder = new ContextMenuBuilder( menu.Items );
            // Earlier items are removed first so commands from a previous opening don't pile up;
            // an empty result shows the no-commands text.
            builder.Clear();

            Dispatcher.RunAsync( () => ViewModelBase.BuildContextMenu( builder ) );
        }

        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            UpdateSelection();
        }

        private void OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            UpdateSelection();
        }

        public void UpdateSelection()
        {
            // The null check repeats at run time because DataContext may have changed before the
            // queued call runs.
            Dispatcher.RunAsync( () => ViewModelBase?.SetSelectedNodes( documentFilesDataGrid.SelectedItems ) );
        }

        /// <summary>
        /// The element's Name serves as the settings key, so two views with the same Name share
        /// stored values.
        /// </summary>
        public string UniqueName => Name;
        public void FillDefaultValues( Dictionary<string, object> defaultValuesByName )
        {
            // Used when nothing is stored: sort by the first column, ascending.
            defaultValuesByName[nameof(GridLayout)] = GridLayoutInfoS.GetSortByFirstColumnLayout( ListSortDirection.Ascending );
        }

        public bool Convert( ref object value, int version )
        {
            return false;
        }
    }
}
