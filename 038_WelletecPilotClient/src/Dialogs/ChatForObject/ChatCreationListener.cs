/*
 * Waits for a chat linked to the source object to appear in the repository and hands it to a
 * callback once. Start subscribes the listener to repository messages. A chat-members message that
 * adds the current person, or a chat-relation message naming the source object, makes it request
 * that chat with itself as the result listener. When the loaded chat has a relation to the object,
 * it unsubscribes, calls the callback and ignores everything after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    internal class ChatCreationListener : IListener<INMessage>, IDispatchingListener, IResultListener<INChatInfo>
    {
        private readonly INObject _source;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private readonly Action<IEnumerable<INChatInfo>> _loaded;
        /// <summary>
        /// Set once the callback has fired; both Notify methods return early on it, so a late or
        /// repeated notification cannot report the chat a second time.
        /// </summary>
        private bool _created = false;
        public ChatCreationListener(INObject source, IProjectionsRepository repository, IContextThreadDispatcher dispatcher, Action<IEnumerable<INChatInfo>> loaded)
        {
            _source = source;
            _dispatcher = dispatcher;
            _repository = repository;
            _loaded = loaded;
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Start()
        {
            _repository.Subscribe(this);
        }

        public void Notify(IEnumerable<INMessage> messages)
        {
            if (_created) return;
            foreach (var message in messages)
            {
                // A member change that adds the current person loads the chat without checking it
                // here; whether the chat belongs to this object is decided later, in the result
                // Notify.
                if (message.Type == MessageType.ChatMembers)
                {
                    var add = message.GetMessageData<DChatMembersData>().Changes.
                        FirstOrDefault(member => member.PersonId == _repository.CurrentPerson().Id);
                    if (add != null)
                    {
                        _repository.LoadChat(message.ChatId, this);
                        break;
                    }
                }

                if (message.Type == MessageType.ChatRelation)
                {
                    var data = message.GetMessageData<DChatRelation>();
                    // A relation to another object skips only this message, so later messages in
                    // the same batch are still checked; after one chat load is requested the loop
                    // stops.
                    if (data.ObjectId != _source.Id) continue;
                    _repository.LoadChat(message.ChatId, this);
                    break;
                }
            }
        }

        /// <summary>
        /// Receives the chat loaded by LoadChat; an empty result is ignored and the listener stays
        /// subscribed.
        /// </summary>
        public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
        {
            if (_created) return;
            var chatInfo = messages.FirstOrDefault();
            if (chatInfo == null) return;
            if (chatInfo.Relations.Exists(r => r.ObjectId == _source.Id))
            {
                // Unsubscribing before the callback runs and before the flag is set keeps further
                // repository messages from starting more loads.
                _repository.Unsubscribe(this);
                _loaded(new[] { chatInfo });
                _created = true;
            }
        }
    }
}
