/*
 * Shows a chat's attachments as a read-only tab with a count badge. The constructor creates a
 * read-only attachments manager and queues a repository load of the chat's attachments onto the UI
 * thread, passing itself as the listener, so loaded relations come back through Notify. Notify
 * drops deleted and already-seen relations and hands the rest to the manager. Each change to the
 * manager's Attachments collection raises a change notification for CounterText.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public class ChatAttachmentsViewModel : PropertyChangedBase, IListener<INChatRelation>, IDispatchingListener, ICompactTabItem
    {
        private readonly IViewModelContext _viewModelContext;

        public ChatAttachmentsViewModel(IViewModelContext viewModelContext, INChat chat)
        {
            _viewModelContext = viewModelContext;

            AttachmentsManager = new Chats.Chat.ChatAttachmentsManager(viewModelContext) { IsReadonly = true };
            // The handler is attached before the load is queued, so the first loaded items already
            // refresh the counter. UnsubscribeAll removes it.
            AttachmentsManager.Attachments.CollectionChanged += AttachmentsOnCollectionChanged;
            
            viewModelContext.DialogService.OnUiThreadAsync(() =>
            {
                // The full DateTime range and an int.MaxValue count ask for every attachment of
                // the chat; the results arrive through Notify on this listener.
                _viewModelContext.Context.GetRepository().LoadChatAttachments(chat.Id, DateTime.MinValue, DateTime.MaxValue, int.MaxValue, this);
            });
        }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public ChatAttachmentsManager AttachmentsManager { get; }

        public string Title => Client.Properties.Resources.AttachmentsCaption;

        public ImageSource Icon => Icons.Instance.AttachIcon;

        public string CounterText
        {
            get
            {
                // Counts only IAttachment items in the filtered visible view. For example, an
                // empty view yields an empty string rather than "0".
                int counter = AttachmentsManager.VisibleAttachments.View.OfType<IAttachment>().Count();

                return counter == 0 ? string.Empty : counter.ToString();
            }
        }

        public bool IsCounterHighlighted => false;

        /// <summary>
        /// Holds the keys of relations already handed to the manager, keyed by object id and attach
        /// time. Tuple compares by value, so a repeated notification for the same attachment is
        /// filtered out.
        /// </summary>
        private HashSet<Tuple<Guid, DateTime>> _loadedAttachmentId = new HashSet<Tuple<Guid, DateTime>>();

        public void Notify(IEnumerable<INChatRelation> e)
        {
           _viewModelContext.DialogService.OnUiThreadAsync(async () =>
            {
                var newChatAttachments = e
                    .Where(x => !x.IsDeleted && !_loadedAttachmentId.Contains(new Tuple<Guid, DateTime>(x.ObjectId, x.AttachedTime)))
                    .Select(x => x)
                    .Distinct()
                    .ToList();

                if (newChatAttachments.Count > 0)
                {
                    foreach (var chatAttachment in newChatAttachments)
                    {
                        // Keys are recorded before the awaited load, so a notification arriving
                        // while the load is running does not queue the same attachments again.
                        _loadedAttachmentId.Add(new Tuple<Guid, DateTime>(chatAttachment.ObjectId, chatAttachment.AttachedTime));
                    }
                    await AttachmentsManager.LoadAttachmentsAsync(newChatAttachments);
                }
            });
        }

        private void AttachmentsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange("CounterText");
        }

        public void UnsubscribeAll()
        {
            // Detaches the counter handler from the manager's collection, so no further
            // CounterText notifications are raised.
            AttachmentsManager.Attachments.CollectionChanged -= AttachmentsOnCollectionChanged;
        }
    }
}
