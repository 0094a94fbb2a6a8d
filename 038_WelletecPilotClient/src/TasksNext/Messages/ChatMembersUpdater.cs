using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    /// <summary>
    /// Gives the members of the chat related to a task or workflow to change.
    /// </summary>
    class ChatMembersUpdater
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        public ChatMembersUpdater(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// The modifier of the members of the object's chat; null when the object has no chat.
        /// </summary>
        public async Task<MembersModifier> GetMembersModifierAsync(Guid objectId)
        {
            var listener = new RelatedChatListener(_dispatcher);
            _repository.LoadRelatedChats(objectId, ChatRelationType.Relation, listener);
            var chatInfo = await listener.Task;
            return chatInfo == null ? null : new MembersModifier(chatInfo.Chat, _repository.NewMessageModifier());
        }

        /// <summary>
        /// Takes the first chat of the first answer.
        /// </summary>
        private class RelatedChatListener : IResultListener<INChatInfo>, IDispatchingListener
        {
            private readonly TaskCompletionSource<INChatInfo> _result = new TaskCompletionSource<INChatInfo>();

            public RelatedChatListener(IContextThreadDispatcher dispatcher)
            {
                Dispatcher = dispatcher;
            }

            public IContextThreadDispatcher Dispatcher { get; }

            public Task<INChatInfo> Task => _result.Task;

            public void Notify(IEnumerable<INChatInfo> result, LoadResultKind resultKind)
            {
                _result.TrySetResult(result?.FirstOrDefault());
            }
        }
    }
}
