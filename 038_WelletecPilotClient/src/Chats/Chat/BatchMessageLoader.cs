/*
 * Pages backward through one chat's messages in batches until a requested message id turns up.
 * FindMessage records the target and asks the repository for a batch below the current local and
 * server date bounds, with this object as the result listener. Each Notify forwards the batch to
 * the caller's listener and lowers the bounds to the batch's last message. It then either finishes
 * when the target is present or requests the next batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public abstract class BatchMessageLoader : IBatchMessageLoader, IResultListener<INMessage>, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid _chatId;
        private readonly IContextThreadDispatcher _dispatcher;
        private int _batch;
        private DateTime _fromMessageDate;
        private IResultListener<INMessage> _listener;
        /// <summary>
        /// Id being searched for; Guid.Empty means no search is running, which is what IsLoading
        /// reports.
        /// </summary>
        private Guid _goal;
        private Action _msgLoadedAction;
        /// <summary>
        /// Upper date bounds for the next request, starting at DateTime.MaxValue; only
        /// SetUpperBound lowers them and only Reset restores them.
        /// </summary>
        private DateTime _toMessageDateLocal;
        private DateTime _toMessageDateServer;

        public BatchMessageLoader(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, 
            Guid chatId, DateTime fromMessageDate, int batch)
        {
            _repository = repository;
            _chatId = chatId;
            _dispatcher = dispatcher;
            _fromMessageDate = fromMessageDate;
            _batch = batch;
            _toMessageDateLocal = DateTime.MaxValue;
            _toMessageDateServer = DateTime.MaxValue;
        }

        public virtual bool IsLoading => _goal != Guid.Empty;

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public virtual void FindMessage(IResultListener<INMessage> listener, Guid toLoad, Action msgLoaded)
        {
            _listener = listener;
            _msgLoadedAction = msgLoaded;
            _goal = toLoad;
            // Bounds are not cleared here, so after Stop a new search resumes below the last batch
            // seen; call Reset to start again from MaxValue.
            _repository.LoadMessages(_chatId, _fromMessageDate, _toMessageDateLocal, _toMessageDateServer, _batch, this);
        }

        public virtual void Stop()
        {
            _listener = null;
            _goal = Guid.Empty;
            _msgLoadedAction = null;
        }

        public virtual void Reset()
        {
            Stop();
            _toMessageDateLocal = DateTime.MaxValue;
            _toMessageDateServer = DateTime.MaxValue;
        }

        public virtual void Notify(IEnumerable<INMessage> msgs, LoadResultKind resultKind)
        {
            var list = msgs.ToList();

            if (!list.Any())
                return;

            // A null listener means Stop ran, so results arriving after cancellation are dropped
            // without requesting more.
            if (_listener == null)
                return;

            // The batch is delivered before the target check, so the caller already holds the
            // target message when msgLoaded runs.
            _listener.Notify(list, resultKind);
            bool isCorrectDateBound = SetUpperBound(list.Last());
            foreach (var msg in list)
            {
                if (msg.Id == _goal)
                {
                    Finish();
                    return;
                }                
            }

            // If neither bound moved, the next request would use the same bounds, so the search
            // stops here without calling msgLoaded and IsLoading stays true.
            if (isCorrectDateBound)
                _repository.LoadMessages(_chatId, _fromMessageDate, _toMessageDateLocal, _toMessageDateServer, _batch, this);
        }

        private void Finish()
        {
            _msgLoadedAction();
            Stop();
        }

        private bool SetUpperBound(INMessage msg)
        {
            var isCorrectDateBound = false;
            if (msg.LocalDate < _toMessageDateLocal)
            {
                _toMessageDateLocal = msg.LocalDate;
                isCorrectDateBound = true;
            }

            if (msg.ServerDate != null)
            {
                if (msg.ServerDate.Value < _toMessageDateServer)
                {
                    _toMessageDateServer = msg.ServerDate.Value;
                    isCorrectDateBound = true;
                }
            }

            return isCorrectDateBound;
        }
    }
}
