/*
 * Finds or creates the one-to-one chat with a given person and returns the outcome as a task.
 * CreateAsync must run first: it creates the completion source and asks the repository to load the
 * personal chat, with this object as listener. Notify completes the task with a loaded chat whose
 * id is not empty; while online, empty Sentinel or Local results are skipped so a later result can
 * still supply the chat. Otherwise it sends a create-chat message once and completes with the chat
 * that call returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    internal class PersonalChatCreator : IResultListener<INChatInfo>
    {
        private readonly int _personId;
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private TaskCompletionSource<INChatInfo> _completion;
        private bool _isChatCreated;

        public PersonalChatCreator(IContextWrapper context, IContextThreadDispatcher dispatcher, int personId)
        {
            _context = context;
            _dispatcher = dispatcher;
            _personId = personId;
        }

        public Task<INChatInfo> CreateAsync()
        {
            _completion = new TaskCompletionSource<INChatInfo>();
            _context.GetRepository().LoadPersonalChat(_personId, this);
            return _completion.Task;    
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Notify(IEnumerable<INChatInfo> messages, LoadResultKind loadResultKind)
        {
            var chatInfo = messages.FirstOrDefault();
            if (chatInfo != null && !chatInfo.Chat.Id.IsEmpty())
            {
                // TrySetResult keeps the first result; later calls leave the task unchanged.
                _completion.TrySetResult(chatInfo);
                return;
            }

            if (loadResultKind == LoadResultKind.Sentinel || loadResultKind == LoadResultKind.Local)
            {
                if (_context.GetConnectionListener(_dispatcher).IsOnline)
                {
                    return;
                }
            }

            // Stops a second create message when several empty results arrive.
            if (_isChatCreated)
            {
                return;
            }

            var chat = CreateNewChat();
            _completion.TrySetResult(chat);
            _isChatCreated = true;
            return;
        }

        private INChatInfo CreateNewChat()
        {
            var modifier = _context.GetRepository().NewMessageModifier();
            return modifier.SendCreatePersonalChatMessage(_personId);
        }
    }
}
