/*
 * Code-behind for the chat edit window that saves and restores the window's size and position and
 * its grid layout through the settings serializer. Restoring happens when the view is loaded.
 * Saving happens when it is unloaded and when the dispatcher starts shutting down. The settings
 * key and the default height depend on whether the view model allows member editing, so the edit
 * and rename forms keep separate stored sizes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using RectS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.RectS;

namespace Welletec.Pilot.Client.Chats.ChatEdit
{
    [Obsolete]
    public partial class ChatEditView : ISupportSettingsSerialization
    {
        /// <summary>
        /// Found on load; it stays null until then, which lets SaveState skip saving for a view
        /// that never reached a window.
        /// </summary>
        private Window _ownerWindow;

        public ChatEditView()
        {
            InitializeComponent();
            Loaded += ViewLoaded;
            Unloaded += (s, a) => SaveState();

            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
        }

        public ChatEditViewModel ViewModel => DataContext as ChatEditViewModel;

        [SerializableSetting(Version = 1)]
        public WindowStateS SavedState { get; set; }

        [SerializableSetting(Version = 1)]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(chatEditLayoutRoot); }
            set { GridInfoS.ApplyToGrid(chatEditLayoutRoot, value); }
        }

        private void SaveState()
        {
            if (_ownerWindow == null)
                return;
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            // Restore must run before ApplyToWindow so that SavedState holds the stored or default
            // value when it is applied to the window.
            _ownerWindow = this.FindParent<Window>();
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
            Focus();
        }

        /// <summary>
        /// Acts as the settings key, so the member-editing and rename-only forms keep their window
        /// states apart.
        /// </summary>
        public string UniqueName => ViewModel != null && ViewModel.CanEditMembers
            ? "ChatEditView"
            : "ChatRenameView";

        /// <summary>
        /// With members editable the default is 850 by 450, otherwise 850 by 350.
        /// </summary>
        private int DefaultHeight => ViewModel != null && ViewModel.CanEditMembers
            ? 450
            : 350;

        private int DefaultWidth => 850;

        /// <summary>
        /// Supplies the starting window size used when no state has been stored yet under the
        /// current UniqueName.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName.Add(nameof(SavedState), new WindowStateS
            {
                Rect = new RectS
                {
                    Height = DefaultHeight,
                    Width = DefaultWidth
                }
            });
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
