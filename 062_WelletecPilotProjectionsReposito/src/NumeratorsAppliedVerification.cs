/*
 * Waits asynchronously until an object's numerator attributes no longer hold unformatted {…}
 * templates, or until the object no longer exists. VerifyAsync checks once immediately. If that
 * check fails, it subscribes to repository changes for the object and to connection state, and
 * each later notification re-reads and re-checks the object. Every ending path reports the
 * instance to IVerificationCompleted: success resolves true, while going offline or into an error
 * state resolves false. An instance handles one pending verification, since the target id and
 * completion source are single fields.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.ProjectionsRepository
{
    class NumeratorsAppliedVerification : IObjectsListener, IDispatchingListener, INumeratorsAppliedVerification
    {
        private readonly IConnectionListener _connectionListener;
        private readonly IVerificationCompleted _verificationCompleted;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;
        private Guid _targetId;
        private TaskCompletionSource<bool> _tcs;

        public NumeratorsAppliedVerification(IContext context, IContextThreadDispatcher dispatcher, IConnectionListener connectionListener, IVerificationCompleted verificationCompleted)
        {
            _connectionListener = connectionListener;
            _verificationCompleted = verificationCompleted;
            _dispatcher = dispatcher;
            _repository = context.GetRepository();
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Both Offline and Error end the wait with false and detach from further state
            // events.
            if (e.State == ConnectionState.Offline || e.State == ConnectionState.Error)
            {
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                _verificationCompleted.Completed(this);
                _tcs.TrySetResult(false);
            }
        }

        /// <summary>
        /// Without a connection it completes at once with false and never creates the completion
        /// source.
        /// </summary>
        public Task<bool> VerifyAsync(Guid targetId, System.Threading.CancellationToken cancellationToken)
        {
            if (!_connectionListener.IsOnline)
            {
                _verificationCompleted.Completed(this);
                return Task.FromResult(false);
            }

            _tcs = new TaskCompletionSource<bool>();
            // TrySet* is used throughout, so whichever of cancellation, success or disconnection
            // comes first settles the task, and later attempts are ignored.
            cancellationToken.Register(() => _tcs.TrySetCanceled());

            _targetId = targetId;
            var root = _repository.GetObject(targetId);
            if (VerifyNumeratorsApplied(root))
            {
                _verificationCompleted.Completed(this);
                _tcs.TrySetResult(true);
            }
            else
            {
                _repository.Subscribe(new[] { targetId }, this);
                _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            }
            return _tcs.Task;
        }

        /// <summary>
        /// The notified ids and type are ignored: the stored target is re-read on every call, and
        /// nothing happens until the check passes.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var newItem = _repository.GetObject(_targetId);
            if (VerifyNumeratorsApplied(newItem))
            {
                _repository.Unsubscribe(new[] { _targetId }, this);
                _verificationCompleted.Completed(this);
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                _tcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// Returns true when the object is gone or when every numerator value is empty, missing,
        /// starts with the deferred marker, or has no brace pair. An object that is not yet loaded
        /// returns false so the wait continues.
        /// </summary>
        protected virtual bool VerifyNumeratorsApplied(IObject newItem)
        {
            if (newItem.DataState == DataState.NonExistent)
                return true;

            if (newItem.DataState != DataState.Loaded)
                return false;

            foreach (var attribute in newItem.Type.Attributes)
            {
                if (attribute.Type != MAttrType.Numerator)
                    continue;

                DValue val;
                if (!newItem.Attributes.TryGetValue(attribute.Name, out val))
                    continue;

                if (!string.IsNullOrEmpty(val.StrValue) &&
                    !val.StrValue.StartsWith(NumeratorDescription.Deferred) &&
                    FormatterRegex.IsMatch(val.StrValue))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Matches any {…} group, so "DOC-{N}" counts as not yet applied while "DOC-42" passes.
        /// </summary>
        private static readonly Regex FormatterRegex = new Regex("{([^}]*)}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }
}
