/*
 * View model for one task message: reads its text, author, time and attachments from the message
 * object and refreshes them when the repository sends a notification. The constructor subscribes
 * this instance for the message id and then fills every property once. Notify repeats the same
 * read, and every setter raises a property change, even when the value is unchanged, so bound
 * views update.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    public class TaskMessage : PropertyChangedBase, IObjectsListener
    {
        private readonly IObject _messageObj;
        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        private string _text;
        private string _author;
        private DateTime _dateTime;
        private bool _isYourMessage;
        private TaskMessageAttachmentsManager _attachmentsManager;

        public TaskMessage(IObject messageObj, IViewModelContext viewModelContext)
        {
            if (messageObj == null)
                throw new ArgumentNullException("messageObj");
            if (viewModelContext == null)
                throw new ArgumentNullException("viewModelContext");

            // The fields must be set before subscribing and reading, because OnMessageObjChanged
            // uses both the repository and the context.
            _messageObj = messageObj;
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _repository.Subscribe(new[] { messageObj.Id }, this);
            OnMessageObjChanged();
        }

        public IObject MessageObj { get { return _messageObj; } }

        /// <summary>
        /// Exposes the dialog service's UI-thread dispatcher to callers that must touch bound state
        /// on that thread.
        /// </summary>
        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                NotifyOfPropertyChange(() => Author);
            }
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                NotifyOfPropertyChange(() => DateTime);
            }
        }

        public bool IsYourMessage
        {
            get { return _isYourMessage; }
            private set
            {
                _isYourMessage = value;
                NotifyOfPropertyChange(() => IsYourMessage);
            }
        }

        public TaskMessageAttachmentsManager AttachmentsManager
        {
            get { return _attachmentsManager; }
            set
            {
                _attachmentsManager = value;
                NotifyOfPropertyChange(() => AttachmentsManager);
            }
        }

        /// <summary>
        /// Ignores which ids and which notification type arrived and rebuilds everything from the
        /// stored message object; only this message's id is subscribed.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<Guid> ids, NotificationType notificationType)
        {
            OnMessageObjChanged();
        }

        public override string ToString()
        {
            return Text;
        }

        private void OnMessageObjChanged()
        {
            // The cast fails if the attribute holds anything other than a string or null.
            Text = (string)_messageObj.Attributes["Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"];
            var account = _repository.CurrentPerson();
            var creator = _messageObj.Creator;
            // Ownership is decided by comparing the ids of the current person and the creator; for
            // one's own messages the author shows the localized "you" text instead of a formatted
            // name.
            IsYourMessage = account.Id == creator.Id;
            Author = IsYourMessage ? Welletec.Pilot.ProjectionsRepository.Properties.Resources.YouString : PersonDisplayNameFormatter.Format(creator, _repository);
            // Converted to local time so that day grouping, which compares against the local
            // current date, puts the message under the right day.
            DateTime = _messageObj.Created.ToLocalTime();

            // Every refresh that finds attachment relations builds a new read-only manager; when
            // none are found, AttachmentsManager is left unchanged.
            var attached = _messageObj.Relations.Any(x => x.Type == RelationType.MessageAttachments);
            if (attached)
            {
                AttachmentsManager = new TaskMessageAttachmentsManager(_messageObj.Relations.Where(x => x.Type == RelationType.MessageAttachments).Select(x => x.TargetId), _viewModelContext, _messageObj.Id) { IsReadonly = true };
            }
        }
    }
}
