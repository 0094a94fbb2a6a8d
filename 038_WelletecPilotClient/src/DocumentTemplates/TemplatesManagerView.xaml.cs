/*
 * Code-behind of the templates manager view; it keeps the grid layout and the owning window's
 * state between sessions. Settings are restored when the view loads and saved when it unloads or
 * when the dispatcher starts shutting down, under the key given by UniqueName.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    public partial class TemplatesManagerView : ISupportSettingsSerialization
    {
        private Window _ownerWindow;

        public TemplatesManagerView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Also saves when the dispatcher starts shutting down, not only on Unloaded.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        [SerializableSetting(Version = 1)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(rootLayout); }
            set { GridInfoS.ApplyToGrid(rootLayout, value); }
        }

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The owner window can be found only once the view is in the visual tree, which is why
            // this runs on Loaded and not in the constructor.
            _ownerWindow = LayoutHelper.FindParent<Window>(this);
            // Restore runs before ApplyToWindow so that SavedState holds the stored value when it
            // is applied.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void SaveState()
        {
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName => "DocumentTemplatesManager";


        /// <summary>
        /// Supplies the layout's default grid as the fallback value for the GridInfo setting.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName.Add("GridInfo", GridInfoEx.GetDefaultGridInfo(rootLayout));
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
