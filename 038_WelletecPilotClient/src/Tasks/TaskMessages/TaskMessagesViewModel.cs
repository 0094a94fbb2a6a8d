/*
 * Shows the chat that belongs to one task and keeps it scrolled to the newest message. The
 * constructor builds the chat view model, listens to its message collection and asks the
 * repository for the chats related to the task, passing itself as the result listener. Notify then
 * binds the first chat found, only while the chat is still uninitialized. Every change to the
 * message list scrolls the attached view to its end. Dispose removes the handler and disposes the
 * chat.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tasks.TaskMessages;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// The messages of a task: the task's chat, found among the chats related to the task (or
    /// created with the first message), scrolled to its end when messages arrive.
    /// </summary>
    public class TaskMessagesViewModel : IResultListener<INChatInfo>, IDispatchingListener, IDisposable
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        private readonly ChatViewModel _chat;

        public TaskMessagesViewModel(ITask task, IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _chat = new TaskChatViewModel(viewModelContext, null, task);
            // The handler is attached before the related chats are requested, so messages that
            // arrive with the first loaded chat already scroll the view.
            _chat.Messages.CollectionChanged += OnMessagesChanged;
            _repository.LoadRelatedChats(task.Id, ChatRelationType.Relation, this);
        }

        public ChatViewModel Chat => _chat;

        /// <summary>
        /// Set by the view; until it is set, message changes scroll nothing.
        /// </summary>
        public IScrollView ScrollView { get; set; }

        /// <summary>
        /// The UI thread dispatcher that the dispatching listener exposes.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public void SetIsActive(bool isActive)
        {
            _chat.SetIsActive(isActive);
        }

        public void Notify(IEnumerable<INChatInfo> chatInfos, LoadResultKind loadResultKind)
        {
            // Only the first chat counts; an empty result leaves the chat as it was.
            var chatInfo = chatInfos.FirstOrDefault();
            // Once the chat is initialized, later notifications cannot swap in another chat.
            if (chatInfo != null && !_chat.IsInitialized)
                _chat.Update(chatInfo);
        }

        public void Dispose()
        {
            // Detaching first ensures the messages cleared by disposing the chat no longer reach
            // OnMessagesChanged.
            _chat.Messages.CollectionChanged -= OnMessagesChanged;
            _chat.Dispose();
        }

        private void OnMessagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ScrollView?.ScrollToEnd();
        }
    }
}
