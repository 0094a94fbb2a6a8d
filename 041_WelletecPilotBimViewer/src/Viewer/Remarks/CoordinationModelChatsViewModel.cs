/*
 * Provides a sidebar tab that hosts the chat view for one coordination model. The constructor only
 * stores the chat controls provider, so the view stays null until Initialize runs. Initialize
 * builds chat control options with tab headers and chat info turned on. It then asks the provider
 * for the object chats control of the given model id and publishes that control's View through a
 * property that raises change notifications. Dispose clears the view, which also raises a
 * notification. Id returns the same value as AutomationId, and ToString returns Title.
 */
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.SDK;
using System;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    public class CoordinationModelChatsViewModel : PropertyChangedBase, ICompactTabItem, IDisposable, ISidebarTab
    {
        private readonly IChatControlsProvider _chatControlsProvider;
        /// <summary>
        /// Null before Initialize and again after Dispose; bindings learn of both changes through
        /// the property setter.
        /// </summary>
        private FrameworkElement _coordinationModelChatsView;
        private bool _isSelected;
        private bool _isVisible = true;

        public CoordinationModelChatsViewModel(IChatControlsProvider chatControlsProvider)
        {
            _chatControlsProvider = chatControlsProvider;
        }


        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the same value raises no change notification.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public FrameworkElement CoordinationModelChatsView
        {
            get => _coordinationModelChatsView;
            private set
            {
                _coordinationModelChatsView = value;
                NotifyOfPropertyChange(nameof(CoordinationModelChatsView));
            }
        }

        public void Initialize(Guid coordinationModelId)
        {
            InitializeCoordinationModelChatsView(coordinationModelId);
        }

        private void InitializeCoordinationModelChatsView(Guid coordinationModelId)
        {
            var options = _chatControlsProvider.NewChatControlOptions()
                .WithShowTabHeaders(true)
                .WithShowChatInfo(true);
            var chatControl = _chatControlsProvider.GetObjectChatsControl(coordinationModelId, options);
            
            CoordinationModelChatsView = chatControl.View;
        }

        public string Id => AutomationId;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Unlike IsSelected, this setter raises a notification on every assignment, even
                // when the value is unchanged.
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public ImageSource Icon => Icons.Instance.ChatsIcon;
        public string Title => Resources.ChatsTitle;
        /// <summary>
        /// Both counter members are constant, so the counter text is always empty and never
        /// highlighted.
        /// </summary>
        public string CounterText => string.Empty;
        public bool IsCounterHighlighted =>  false;
        public string AutomationId => SidebarTabIds.ModelChatTab;

        public override string ToString()
        {
            return Title;
        }

        public void Dispose()
        {
            CoordinationModelChatsView = null;
        }
    }
}
