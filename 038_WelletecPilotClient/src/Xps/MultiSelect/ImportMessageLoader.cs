/*
 * Loads the messages of the chat that the repository reports as forwarded-related to a given chat,
 * and returns them once that chat's last message has arrived. LoadAsync registers this object as
 * the listener and awaits a TaskCompletionSource. The chat-info Notify either completes at once,
 * when there is no suitable chat, or records the last message and requests all messages. The
 * message Notify stores each message, or its latest edit, until the recorded last message id is
 * seen. The flags and completion source are never reset, so an instance serves a single load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    internal class ImportMessageLoader : IResultListener<INMessage>, IResultListener<INChatInfo>, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private bool _chatLoaded;
        private INMessage _lastMessage;
        private bool _messagesLoaded;
        private readonly Dictionary<Guid, INMessage> _loadedMessages = new Dictionary<Guid, INMessage>();
        /// <summary>
        /// The result is false when no suitable chat exists and true when messages reached the last
        /// one. LoadAsync ignores the value and returns whatever was collected.
        /// </summary>
        private readonly TaskCompletionSource<bool> _completedTcs = new TaskCompletionSource<bool>();

        public ImportMessageLoader(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _repository = context.GetRepository();
            _dispatcher = dispatcher;
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public bool ChatLoaded => _chatLoaded;


        public async Task<List<INMessage>> LoadAsync(Guid chatId)
        {
            _repository.LoadRelatedChats(chatId, ChatRelationType.Forwarded, this);
            await _completedTcs.Task;
            return _loadedMessages.Values.ToList();
        }

        public void Notify(IEnumerable<INMessage> messages, LoadResultKind resultKind)
        {            
            if (_messagesLoaded)
                return;

            foreach (var message in messages)
            {
                // _lastMessage is set by the chat-info Notify before LoadMessages is requested, so
                // it is available when messages come in.
                if (message.Id == _lastMessage.Id)
                {
                    _messagesLoaded = true;
                }

                // If edits exist, the one with the latest LocalDate is stored, but still under the
                // original message's id.
                var editMessage = GetEditedMessage(message);
                if (editMessage != null)
                {
                    _loadedMessages[message.Id] = editMessage;
                    continue;
                }

                _loadedMessages[message.Id] = message;
            }

            // SetResult runs at most once, because every later call returns early on
            // _messagesLoaded.
            if (_messagesLoaded)            
                _completedTcs.SetResult(true);            
        }

        private INMessage GetEditedMessage(INMessage message)
        {
            return message.RelatedMessages.Where(x => x.Type == MessageType.EditTextMessage).OrderBy(x => x.LocalDate).LastOrDefault();
        }

        public void Notify(IEnumerable<INChatInfo> chatInfos, LoadResultKind resultKind)
        {
            if (_chatLoaded || _messagesLoaded)
                return;

            var message = chatInfos.FirstOrDefault();
            // An info without a chat, or with an empty chat id, is treated as no chat.
            var chatInfo = message?.Chat != null && message.Chat.Id != Guid.Empty ? message : null;
            if (chatInfo == null || !MessageTypeHelper.TypesToLoad.Contains(chatInfo.LastMessage.Type))
            {                
                _messagesLoaded = true;
                _completedTcs.SetResult(false);
                return;
            }

            _chatLoaded = true;
            _lastMessage = chatInfo.LastMessage;
            // The widest date range and int.MaxValue count request every message of the chat,
            // delivered to the message Notify above.
            _repository.LoadMessages(chatInfo.Chat.Id, DateTime.MinValue, DateTime.MaxValue, DateTime.MaxValue, int.MaxValue, this);
        }
    }
}
