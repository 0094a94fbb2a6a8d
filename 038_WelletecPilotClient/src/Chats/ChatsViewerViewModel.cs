/*
 * Tab view model for the chats page that pairs a chat list with the view model of the one chat
 * currently selected. When the list selection changes, OnSelectedChatChanged disposes the previous
 * chat view model and builds a new one with a batch message loader. When nothing single is
 * selected, it sets the list commands from the cached flags of the last single chat and the
 * selected items. The tab's active state, title and shelved navigation selection follow the
 * selection. The tab state stores the selected chat id so the selection can be restored later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Chats.ChatInfo;
using Welletec.Pilot.Client.Chats.ChatsList;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme;
using NavigationTarget = Welletec.Pilot.ProjectionsRepository.NavigationTarget;
using GuidListS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.GuidListS;

namespace Welletec.Pilot.Client.Chats
{
    public class ChatsViewerViewModel : PropertyChangedBase, IChatsListHost, ITabContentVewModel, ICanClose, ITitleProvider
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly ITitleChangeProvider _tabTitleChangeProvider;
        private bool _isActive;
        /// <summary>
        /// Cached from the last CanExecuteCommandsChanged of a single selected chat and reused when
        /// the selection turns into several chats.
        /// </summary>
        private bool _canLeaveSingleSelectedChat;
        private bool _isNotifiableSingleSelectedChat;

        public ChatsViewerViewModel(IViewModelContext viewModelContext, ITitleChangeProvider tabTitleChangeProvider, string serializationId)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            // A missing title provider is replaced so UpdateSelectedTitle can call it without a
            // null check.
            _tabTitleChangeProvider = tabTitleChangeProvider ?? new NullableTitleChangeProvider();
            SerializationId = serializationId;
            ChatsListViewModel = new ChatsListViewModel(_viewModelContext, this, ChatKind.Group, ChatKind.Personal);
        }

        public string SerializationId { get; }
        public string Title => Resources.Chats;

        public ChatsListViewModel ChatsListViewModel { get; }
        public ChatViewModel SelectedChatViewModel { get; private set; }

        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        public void Clear(bool isClose = false)
        {
            // The selected chat view model is disposed but the property keeps its reference.
            ChatsListViewModel?.Clear(isClose);
            SelectedChatViewModel?.Dispose();
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
            ChatsListViewModel?.Clear();
        }

        public bool CloseOnReconnect()
        {
            return true;
        }

        public TabS GetTabState()
        {
            // Only one id is stored even when several chats are selected; with none selected
            // Selection stays null.
            Guid? selectedChatId = ChatsListViewModel?.SelectedChat?.Id;
            return new TabS
            {
                TabType = TabType.Chats,
                Selection = selectedChatId.HasValue ? GuidListS.FromList(new List<Guid> { selectedChatId.Value }) : null
            };
        }

        public void ApplyTabState(TabS state)
        {
            Guid? chatId = state.Selection?.List?.FirstOrDefault();
            if (chatId.HasValue)
                ChatsListViewModel?.SelectChat(chatId.Value);
        }

        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            // Only chat targets are handled; false tells the caller this tab did not take the
            // navigation.
            if (navigationTarget.Type != NavTargetType.Chat || ChatsListViewModel == null)
                return false;

            ChatsListViewModel.LoadAndSelectChat(navigationTarget.ObjectId);

            return true;
        }

        public void SetIsActive(bool isActive)
        {
            _isActive = isActive;

            // Chat view models created later receive the stored value in OnSelectedChatChanged.
            SelectedChatViewModel?.SetIsActive(_isActive);
        }

        public override string ToString()
        {
            return "AUIDChatsTab";
        }

        public void SelectChat(Guid chatId)
        {
            ChatsListViewModel.SelectChat(chatId);
        }

        public void OnSelectedChatChanged()
        {
            var selectedChat = ChatsListViewModel.SelectedChat;

            // The old view model is deactivated and unhooked before disposal, so its events no
            // longer update the list commands.
            if (SelectedChatViewModel != null)
            {
                SelectedChatViewModel.SetIsActive(false);
                SelectedChatViewModel.CanExecuteCommandsChanged -= CanExecuteCommandsChanged;
                SelectedChatViewModel?.Dispose();
            }

            if (selectedChat != null)
            {
                // Each newly selected chat gets its own loader bound to the UI dispatcher and that
                // chat's id.
                var loader = new ThreadSafeBatchMessageLoader(_viewModelContext.Context.GetRepository(),
                    _viewModelContext.DialogService.UiThreadDispatcher, selectedChat.ChatInfo.Chat.Id, DateTime.MinValue, 30);
                SelectedChatViewModel = new ChatViewModel(_viewModelContext, loader, selectedChat.ChatInfo);
            }
            else
            {
                SelectedChatViewModel = null;
            }

            if (SelectedChatViewModel != null)
            {
                 SelectedChatViewModel.SetIsActive(_isActive);
                 SelectedChatViewModel.CanExecuteCommandsChanged += CanExecuteCommandsChanged;
            }
            else
            {
                // No single chat is selected, so rename is never enabled here and leave is decided
                // from the selected items and the cached single-chat flag.
                var chatItemModels = ChatsListViewModel.SelectedChats.OfType<ChatItemViewModel>().ToList();
                if (chatItemModels.Count > 0)
                {
                    foreach (var chatItemModel in chatItemModels)
                    {
                        // Triggers only when the cached flag is true and this item cannot be left.
                        // For example, with the flag true and items [can leave, cannot leave],
                        // leave is disabled.
                        if (chatItemModel.CanLeaveChat != _canLeaveSingleSelectedChat &&
                            !chatItemModel.CanLeaveChat)
                        {
                            ChatsListViewModel.InvalidateCommands(false, false, _isNotifiableSingleSelectedChat);
                            break;
                        }
                    }
                    // With the flag true and every item leavable, leave is enabled. If the flag is
                    // false, neither branch calls InvalidateCommands.
                    if (_canLeaveSingleSelectedChat)
                    {
                        if (chatItemModels.TrueForAll(x => x.CanLeaveChat))
                        {
                            ChatsListViewModel.InvalidateCommands(false, true, _isNotifiableSingleSelectedChat);
                        }
                    }
                }
                else
                    ChatsListViewModel.InvalidateCommands(false, false, false);
            }

            NotifyOfPropertyChange(nameof(SelectedChatViewModel));
            UpdateSelectedTitle();

            // The navigation provider may be absent, in which case nothing is shelved. An empty
            // list records that no chat is selected.
            _viewModelContext.Context.GetNavigationProvider()
                ?.ShelveSelection(NavTargetType.Chat, SelectedChatViewModel == null ? new List<Guid>() : new List<Guid> { SelectedChatViewModel.ChatId });
        }

        public void UpdateSelectedTitle()
        {
            // Falls back to the generic chats title when no single chat is selected.
            string title = ChatsListViewModel.SelectedChat?.Title ?? Resources.Chats;
            ImageSource icon = Icons.Instance.ChatsIcon;
            _tabTitleChangeProvider.ChangeTitle(icon, title, string.Empty);
        }

        /// <summary>
        /// Pushes the selected chat's command state to the list and caches it for
        /// OnSelectedChatChanged.
        /// </summary>
        private void CanExecuteCommandsChanged(object sender, ChatCommandsEventArgs args)
        {
            _canLeaveSingleSelectedChat = args.CanLeaveChat;
            _isNotifiableSingleSelectedChat = args.IsNotifiable;
            ChatsListViewModel.InvalidateCommands(args.CanRenameChat, args.CanLeaveChat, args.IsNotifiable==true);
        }
    }
}
