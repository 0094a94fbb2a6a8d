/*
 * Backs a chat-info tab that shows a chat's name, description and creator, and lets the user edit
 * and save the name and description. _originalName and _originalDescription hold the last values
 * received from the repository, while ChatName and ChatDescription hold the edited text. Save
 * sends a rename message and leaves edit mode, but the originals change only when Notify later
 * receives the updated chat. Cancel restores the edited fields from the originals. CanSave enables
 * saving only when the name is non-empty and something differs from the originals.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Input;
using Welletec.Pilot.ClientCore;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Controls;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public class ChatDescriptionViewModel : PropertyChangedBase, IListener<INChatInfo>, IDispatchingListener, ICompactTabItem
    {
        private readonly IProjectionsRepository _repository;        
        private readonly IContextThreadDispatcher _dispatcher;

        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _goToEditModeCommand;
        private readonly DelegateCommand _cancelCommand;

        private string _chatName;
        private string _originalName;
        private string _chatDescription;
        private string _originalDescription;
        private string _createdBy;
        private INChat _chat;
        private bool _isEditMode;

        public ChatDescriptionViewModel(IViewModelContext viewModelContext, INChat chat, Func<bool> canRename)
        {
            _chat = chat;
            _repository = viewModelContext.Context.GetRepository();
            _dispatcher = viewModelContext.DialogService.UiThreadDispatcher;
            // Registers for INChatInfo updates, which arrive through Notify.
            _repository.Subscribe(this);

            // These setters run before the commands below are created, which is why the setters
            // call _saveCommand with ?.
            ChatName = _originalName = chat.Name;
            // A null description becomes an empty string, so later comparisons in CanSave and
            // Notify never see null on the original side.
            ChatDescription = _originalDescription = chat.Description??string.Empty;
            CreatedBy = GetCreatedByText(chat);

            _saveCommand = new DelegateCommand(Save, CanSave);
            // Whether editing is allowed is decided by the caller's delegate; RaiseCanExecute
            // makes the view query it again.
            _goToEditModeCommand = new DelegateCommand(GoToEditMode, canRename);
            _cancelCommand = new DelegateCommand(Cancel);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                _isEditMode = value;
                NotifyOfPropertyChange("IsEditMode");
            }
        }

        private void GoToEditMode()
        {
            IsEditMode = true;
        }

        private void Cancel()
        {
            // Discards unsaved edits by restoring the last known values.
            ChatName = _originalName;
            ChatDescription = _originalDescription;
            IsEditMode = false;
        }

        public ICommand CancelCommand => _cancelCommand;
        
        public ICommand GoToEditModeCommand => _goToEditModeCommand;

        public ICommand SaveCommand => _saveCommand;

        public ImageSource Icon => Icons.Instance.InfoIcon;

        public string Title => Client.Properties.Resources.ChatDescription;
        
        public bool IsCounterHighlighted => false;

        public string CounterText => null;

        public string ChatName
        {
            get { return _chatName; }
            set
            {
                _chatName = value;
                NotifyOfPropertyChange("ChatName");
                _saveCommand?.RaiseCanExecuteChanged();
            }
        }

        public string ChatDescription
        {
            get { return _chatDescription; }
            set
            {
                _chatDescription = value;
                NotifyOfPropertyChange("ChatDescription");
                _saveCommand?.RaiseCanExecuteChanged();
            }
        }

        public string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                _createdBy = value;
                NotifyOfPropertyChange("CreatedBy");
            }
        }

        public void Notify(IEnumerable<INChatInfo> e)
        {
            // Ignores updates for other chats; only the first matching entry in the batch is used.
            var info = e.FirstOrDefault(x => x.Chat.Id == _chat.Id);
            if (info == null)
            {
                return;
            }
            _chat = info.Chat;
            // A changed name from the repository overwrites both the original and the edited text,
            // so it also replaces any unsaved edit in progress. This is also the only place,
            // besides the constructor, where the originals change after Save.
            if (string.IsNullOrEmpty(_originalName) || !_originalName.Equals(info.Chat.Name))
            {
                ChatName = _originalName = info.Chat.Name;
            }
            if (string.IsNullOrEmpty(_originalDescription) || !_originalDescription.Equals(info.Chat.Description))
            {
                // The same null-to-empty rule as in the constructor applies here.
                ChatDescription = _originalDescription = info.Chat.Description ?? string.Empty;
            }
        }

        internal void RaiseCanExecute()
        {
            // Callers use this when the rename permission behind canRename may have changed.
            _goToEditModeCommand.RaiseCanExecuteChanged();
        }

        private string GetCreatedByText(INChat chat)
        {
            var person = _repository.GetPerson(chat.CreatorId);
            var formatString = Welletec.Pilot.ClientCore.Properties.Resources.ObjectCreatorFormatString;
            // Formats the creator's display name and the creation time, converted from UTC to
            // local time and shown with the short date and time pattern "g".
            return string.Format(formatString, person.DisplayName, chat.CreationDateUtc.ToLocalTime().ToString("g"));
        }

        protected virtual void Save()
        {
            // Sends both the current name and the current description in one rename message.
            _repository.NewMessageModifier().SendRenameChatMessage(_chat, _chatName, _chatDescription);
            // The originals are not updated here, so until Notify delivers the renamed chat,
            // Cancel would restore the old values.
            IsEditMode = false;
        }
        
        private bool CanSave()
        {
            // For example, with original name "Team", unchanged name and unchanged description,
            // the result is false. Editing only the description makes it true. An empty name
            // always makes it false.
            return !string.IsNullOrEmpty(ChatName) && (!string.Equals(_originalName, ChatName) || !string.Equals(_originalDescription, _chatDescription));
        }
    }
}
