/*
 * Shows the chat attached to a task, which may not exist yet when the view opens. A
 * ChatCreationListener watches incoming messages for one that adds the current person to a chat or
 * relates a chat to the task, and then loads that chat. Once the loaded chat is confirmed to
 * relate to the task, the listener hands it to InitializeChat and stops listening. Sending a
 * message before then creates the chat on the spot through ObjectChatCreator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.TaskMessages
{
    class TaskChatViewModel : ChatViewModel
    {
        private readonly ITask _task;
        private readonly ChatCreationListener _chatCreationListener;

        public TaskChatViewModel(
            IViewModelContext viewModelContext,
            INChatInfo chatInfo,
            ITask task
        )
            : base(viewModelContext, chatInfo)
        {
            _task = task;

            DisplayType = ChatViewDisplayType.ShowHeader;

            // Started from the constructor, the listener stays subscribed to the repository until
            // a chat related to the task has loaded.
            _chatCreationListener = new ChatCreationListener(task, _repository, InitializeChat);
            _chatCreationListener.Start();
        }

        public override bool FocusNewMessageInput => false;

        /// <summary>
        /// Only the first chat info is used; after Update, the view subscribes to that chat's
        /// messages and member changes.
        /// </summary>
        private void InitializeChat(IEnumerable<INChatInfo> e)
        {
            var info = e.FirstOrDefault();
            if (info != null)
            {
                Update(info);
                _repository.Subscribe(info.Chat.Id, (IResultListener<INMessage>) this); //task chat may not appear to sender, depends on task status
                _repository.Subscribe(info.Chat.Id, (IResultListener<INChatMember>) this);
            }
        }

        protected override void SendNewMessage()
        {
            // With no chat yet, one is created for the task and applied before the base class
            // sends, so the first message has a chat to go to.
            if (!IsInitialized)
            {
                var creator = new ObjectChatCreator(_repository);
                var info = creator.CreateChat(_task);
                Update(info);
            }

            base.SendNewMessage();
        }

        protected override bool CanSendNewMessage()
        {
            return CanSendNewMessageCore();
        }

        protected override ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            // No header is built for the task chat.
            return null;
        }

        class ChatCreationListener : IListener<INMessage>, IResultListener<INChatInfo>
        {
            private readonly ITask _task;
            private readonly IProjectionsRepository _repository;
            private readonly Action<IEnumerable<INChatInfo>> _loaded;
            /// <summary>
            /// Set once a related chat has loaded; later message batches are then ignored.
            /// </summary>
            private bool _created;

            public ChatCreationListener(ITask task, IProjectionsRepository repository,
                Action<IEnumerable<INChatInfo>> loaded)
            {
                _task = task;
                _repository = repository;
                _loaded = loaded;
            }

            public void Start()
            {
                _repository.Subscribe(this);
            }

            public void Notify(IEnumerable<INMessage> messages)
            {
                if (_created)
                    return;

                foreach (var message in messages)
                {
                    if (message.Type == MessageType.ChatMembers) //when chat is created member is added
                    {
                        var isMember = (from change in message.GetMessageData<DChatMembersData>().Changes
                            where change.PersonId == _repository.CurrentPerson().Id
                            select change).FirstOrDefault();

                        // A membership change for the current person only triggers a load; whether
                        // the chat belongs to this task is checked when the load result arrives.
                        if (isMember != null)
                        {
                            // Only one load is requested per batch; the rest of the batch is
                            // skipped.
                            _repository.LoadChat(message.ChatId, this);
                            return;
                        }
                    }

                    if (message.Type == MessageType.ChatRelation) //when reply to thread is created chat with relation to task is created
                    {
                        var data = message.GetMessageData<DChatRelation>();

                        if (data.ObjectId == _task.Id)
                        {
                            _repository.LoadChat(message.ChatId, this);
                            return;
                        }
                    }
                }
            }

            public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
            {
                var info = messages.FirstOrDefault();
                if (info == null)
                    return;

                // A chat without a relation to this task leaves the listener subscribed and
                // waiting.
                if (info.Relations.Exists(r => r.ObjectId == _task.Id))
                {
                    // Unsubscribing before the callback stops further batches from reaching the
                    // listener once the chat is known.
                    _repository.Unsubscribe(this);
                    _loaded(new[] { info });
                    _created = true;
                }
            }
        }
    }
}
