/*
 * Wraps one chat message for the chat view. On top of the base class's status, reader and reaction
 * tracking, it adds a reply link, a read-only flag, attachments and reaction commands. Each
 * reaction command forwards to the settable ChatViewModel, so the commands do nothing until that
 * property is set. The view-model context supplies the repository handed to the base class and
 * later builds the attachments manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Microsoft.Practices.Prism.Commands;
using INMessage = Welletec.Pilot.DataClasses.INMessage;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class ChatMessage : ChatMessageBase, INavigationAwareNode<Guid>
    {
        private readonly Action<Guid> _replyCallBack;
        private readonly IViewModelContext _viewModelContext;
        private ChatMessage _replayedMessage;
        private MessageAttachmentsManager _attachmentsManager;
        private bool _isReadOnly;

        public ChatMessage(
            IChatViewModel chatViewModel, 
            INMessage message,
            int personId,
            Func<IEnumerable<INChatMember>> getMembersFunc,
            IViewModelContext viewModelContext, 
            Action<Guid> replyCallBack)
            : base(message, personId, getMembersFunc, viewModelContext.Context.GetRepository())
        {
            _viewModelContext = viewModelContext;
            // This is assigned after the base constructor has run. The per-reaction commands built
            // there reach the chat view model only when they are executed, never during
            // construction.
            ChatViewModel = chatViewModel;
            _replyCallBack = replyCallBack;

            PickReactionCommand = new DelegateCommand(() => ChatViewModel?.PickReaction(this));
            ToggleReactionCommand = new DelegateCommand<string>(emoji => ChatViewModel?.ToggleReaction(this, emoji));
        }

        public IChatViewModel ChatViewModel { get; set; }

        public ChatMessage RepliedMessage
        {
            get => _replayedMessage;
            set
            {
                _replayedMessage = value;
                NotifyOfPropertyChange(nameof(RepliedMessage));
            }
        }

        public Action<Guid> ReplyCallBack => _replyCallBack;

        public ICommand PickReactionCommand { get; }
        public ICommand ToggleReactionCommand { get; }

        /// <summary>
        /// The per-reaction commands built in the base class call this method. When ChatViewModel
        /// is null, the toggle is dropped.
        /// </summary>
        protected override void ToggleReaction(string emoji) => ChatViewModel?.ToggleReaction(this, emoji);

        public bool IsNavigationTarget => true;

        /// <summary>
        /// Navigation addresses this node by the message Id, so a change to Id also changes its
        /// navigation key.
        /// </summary>
        public Guid NavigationId => Id;

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }
       
        public MessageAttachmentsManager AttachmentsManager
        {
            get => _attachmentsManager;
            private set
            {
                _attachmentsManager = value;
                NotifyOfPropertyChange(nameof(AttachmentsManager));
            }
        }

        public void AddAttachments(List<Guid> attachmentsIds)
        {
            // A null or empty list leaves any existing manager in place. Otherwise the manager is
            // replaced with a new read-only one built for these ids.
            if (attachmentsIds != null && attachmentsIds.Any())
            {
                AttachmentsManager = new MessageAttachmentsManager(attachmentsIds, _viewModelContext)
                {
                    IsReadonly = true
                };
            }
        }
    }
}
