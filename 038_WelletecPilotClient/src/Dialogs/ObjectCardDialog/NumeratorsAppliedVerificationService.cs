/*
 * Waits until an object's numerator attributes hold real values rather than templates. The service
 * creates one NumeratorsAppliedVerification per VerifyAsync call and keeps it in a list until it
 * reports back through Completed, which keeps it referenced while it waits. A verification checks
 * the object once; if numerators are still pending, it subscribes to repository changes for that
 * object and to connection state. Its task becomes true when a change shows them applied, false
 * when offline or when the connection is lost or cancelled, and cancelled when the token fires.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using System.Text.RegularExpressions;
using System.Linq;

namespace Welletec.Pilot.Client.Dialogs.ObjectCardDialog
{
    internal class NumeratorsAppliedVerificationService : IVerificationCompleted, INumeratorsAppliedVerificationService, IDisposable
    {
        private readonly IContextWrapper _contextWrapper;
        private readonly IConnectionListener _connectionListener;
        /// <summary>
        /// Dispose clears and nulls this list, so VerifyAsync or Completed called after Dispose
        /// throws NullReferenceException.
        /// </summary>
        private List<INumeratorsAppliedVerification> _verifications = new List<INumeratorsAppliedVerification>();

        public NumeratorsAppliedVerificationService(IContextWrapper contextWrapper, IConnectionListener connectionListener)
        {
            _contextWrapper = contextWrapper;
            _connectionListener = connectionListener;
        }

        public Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken)
        {
            var verificaion = new NumeratorsAppliedVerification(_contextWrapper, _connectionListener, this);
            _verifications.Add(verificaion);
            return verificaion.Verify(targetId, cancellationToken);
        }

        public void Completed(INumeratorsAppliedVerification verificator)
        {
            _verifications.Remove(verificator);
        }

        public void Dispose()
        {
            _verifications.Clear();
            _verifications = null;
        }
    }

    internal class NumeratorsAppliedVerification : IObjectsListener, INumeratorsAppliedVerification
    {
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// The TrySet methods let whichever of success, connection loss or cancellation comes first
        /// decide the result; later attempts have no effect.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private readonly IConnectionListener _connectionListener;
        private readonly IVerificationCompleted _verificationCompleted;
        private Guid _targetId;

        public NumeratorsAppliedVerification(IContext context, IConnectionListener connectionListener, IVerificationCompleted verificationCompleted)
        {
            _connectionListener = connectionListener;
            _verificationCompleted = verificationCompleted;
            _repository = context.GetRepository();
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == ConnectionState.ConnectionLost || e.State == ConnectionState.Cancelled)
            {
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                _verificationCompleted.Completed(this);
                _tcs.TrySetResult(false);
            }
        }

        public Task<bool> Verify(Guid targetId, CancellationToken cancellationToken)
        {
            // Offline short-circuit: completion is reported and false returned without reading the
            // repository or creating _tcs.
            if (!_connectionListener.IsOnline)
            {
                _verificationCompleted.Completed(this);
                return Task.FromResult(false);
            }

            _tcs = new TaskCompletionSource<bool>();
            // If the token is already cancelled, the callback runs at once and the task is
            // cancelled before the object is checked, so the TrySetResult below does nothing.
            cancellationToken.Register(() => { _tcs.TrySetCanceled(); });

            _targetId = targetId;

            var obj = _repository.GetObject(targetId);
            if (VerifyNumeratorsApplied(obj))
            {
                _verificationCompleted.Completed(this);
                _tcs.TrySetResult(true);
            }
            else
            {
                // Notify ignores the ids it receives and re-reads _targetId each time.
                _repository.Subscribe(new[] { targetId }, this);
                _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            }

            return _tcs.Task;
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var obj = _repository.GetObject(_targetId);
            if (VerifyNumeratorsApplied(obj))
            {
                _repository.Unsubscribe(new[] { _targetId }, this);
                _verificationCompleted.Completed(this);
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                _tcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// True when the object is Actual and none of its numerator-typed attributes still holds a
        /// template. A value counts as unapplied when it contains at least one {...} group and also
        /// occurs inside one of the attribute's counter description strings. For example,
        /// "{Counter}" found in the description "Doc-{Counter}" is unapplied, while "Doc-15" has no
        /// braces and counts as applied. Attributes of other types, and null or empty values, are
        /// ignored.
        /// </summary>
        protected virtual bool VerifyNumeratorsApplied(IObject newItem)
        {
            // Objects not yet in the Actual state count as not applied, so the wait goes on.
            if (newItem.DataState != DataState.Actual)
                return false;

            Regex regex = new Regex("{([^}]*)}", RegexOptions.IgnoreCase);

            var numeratorAttributes = newItem.Type.Attributes
                .Where(x => x.Type == MAttrType.numerator)
                .ToList();

            var valuesWithoutAppliedNumerators = newItem.Attributes.ToList().Where(value =>
                {
                    var attribute = numeratorAttributes.FirstOrDefault(a => a.Name == value.Key);
                    if (attribute == null)
                    {
                        return false;
                    }

                    var attributeValue = value.Value?.ToString();
                    if (string.IsNullOrEmpty(attributeValue))
                    {
                        return false;
                    }

                    return regex.Matches(attributeValue).Count != 0 && attribute.ParsedConfiguration()
                                   .CounterDescriptions.Descriptions.Select(x => x.DescriptionsAsString)
                                   .Any(x => x.Contains(attributeValue));
                }).ToList();

            return !valuesWithoutAppliedNumerators.Any();
        }
    }
}
