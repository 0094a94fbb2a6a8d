/*
 * A WPF control that saves and restores its grid layout through SettingsSerializer.Current.
 * Nothing is hooked up until UniqueName is given a value. Its change callback then subscribes
 * three handlers: Loaded for a one-time restore, dispatcher shutdown for a save, and Unloaded for
 * a save.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats
{
    /// <summary>
    /// Interaction logic for ChatsViewer.xaml
    /// </summary>
    public partial class ChatsViewer : ISupportSettingsSerialization
    {
        /// <summary>
        /// The change callback only fires when the value actually changes, so a viewer whose
        /// UniqueName stays null is never restored or saved.
        /// </summary>
        public static readonly DependencyProperty UniqueNameProperty = DependencyProperty.Register(
            "UniqueName",
            typeof(string),
            typeof(ChatsViewer),
            new PropertyMetadata(default(string), UniqueNameChanged));

        public ChatsViewer()
        {
            InitializeComponent();
        }

        [SerializableSetting(StoreKind.None)]
        public GridInfoS GridInfo
        {
            // Each get reads the layout fresh from chatsViewerLayoutRoot, and each set applies a
            // value straight to that grid; no copy is kept in a field.
            get { return GridInfoS.FromGrid(chatsViewerLayoutRoot); }
            set { GridInfoS.ApplyToGrid(chatsViewerLayoutRoot, value); }
        }

        public string UniqueName
        {
            get { return (string)GetValue(UniqueNameProperty); }
            set { SetValue(UniqueNameProperty, value); }
        }

        public void FillDefaultValues(System.Collections.Generic.Dictionary<string, object> defaultValuesByName)
        {
            // The key matches the GridInfo property name. Dictionary.Add throws if the caller has
            // already put a "GridInfo" entry in the dictionary.
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(chatsViewerLayoutRoot));
        }

        public bool Convert(ref object value, int version)
        {
            // Returns false for every version and leaves value untouched.
            return false;
        }

        private static void UniqueNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var chatsViewer = (ChatsViewer)sender;
            // Restoring is deferred to Loaded, and the handler removes itself after its first run.
            chatsViewer.Loaded += ChatsViewerOnLoaded;
            // The shutdown subscription is made through WeakEvents, and the Unloaded lambda also
            // saves, so state is written both on application shutdown and when the control leaves
            // the tree.
            WeakEvents.SubscribeShutdownStarted(chatsViewer.Dispatcher, chatsViewer, SaveState);
            chatsViewer.Unloaded += (s, a) => SaveState(chatsViewer);
        }

        private static void ChatsViewerOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var viewer = (ChatsViewer)sender;
            SettingsSerializer.Current.Restore(viewer);
            // The handler unsubscribes only after Restore, so a restore that throws leaves it
            // subscribed for the next Loaded.
            viewer.Loaded -= ChatsViewerOnLoaded;
        }

        private static void SaveState(ChatsViewer chatsViewer)
        {
            SettingsSerializer.Current.Save(chatsViewer);
        }
    }
}
