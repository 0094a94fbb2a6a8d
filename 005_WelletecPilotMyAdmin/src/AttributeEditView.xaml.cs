/*
 * Keeps the size and placement of the window that hosts this view across sessions, and supplies a
 * command that scrolls a given ScrollViewer to its bottom. On load the view finds its parent
 * window, restores SavedState through SettingsSerializer and applies it to that window. On unload
 * it reads the window's current state into SavedState and saves it. The window found on load is
 * kept in a field, so unload saves only when a parent window was found.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Threading;

namespace Welletec.Pilot.MyAdmin
{
    internal partial class AttributeEditView : ISupportSettingsSerialization
    {
        public static readonly DependencyProperty ScrollDownCommandProperty =
           DependencyProperty.Register("ScrollDownCommand", typeof(ICommand), typeof(AttributeEditView), new PropertyMetadata(null));
        public ICommand ScrollDownCommand
        {
            get { return (ICommand)GetValue(ScrollDownCommandProperty); }
            set { SetValue(ScrollDownCommandProperty, value); }
        }
        
        public AttributeEditView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The command parameter is the ScrollViewer to move. A null parameter does nothing,
            // and the scroll is queued on the dispatcher instead of running inline.
            ScrollDownCommand = new DelegateCommand<ScrollViewer>(sv =>
            {
                if (sv == null)
                    return;
                Dispatcher.RunAsync(() => sv.ScrollToBottom(), DispatcherPriority.Normal);
            });
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_ownerWindow == null)
            {
                return;
            }
            SavedState = WindowStateS.GetWindowState(_ownerWindow);
            SettingsSerializer.Current.Save(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = LayoutHelper.FindParent<Window>(this);

            // Restore must run before ApplyToWindow, because Restore is what fills SavedState.
            SettingsSerializer.Current.Restore(this);
            WindowStateS.ApplyToWindow(_ownerWindow, SavedState);
        }

        private Window _ownerWindow;

        #region ISupportSettingsSerialization

        public string UniqueName
        {
            get { return "AttributeEditView"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        [SerializableSetting]
        public WindowStateS SavedState { get; set; }

        #endregion
    }
}
