/*
 * Runs a new numerators-applied verification for each VerifyAsync call. Each verification receives
 * the shared context wrapper, dispatcher and connection listener, plus this service as its
 * completion callback. Each verification stays in the list until it calls Completed, so it stays
 * referenced for the duration of its check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class NumeratorsAppliedVerificationService : IVerificationCompleted, INumeratorsAppliedVerificationService, IDisposable
    {
        private readonly IContextThreadDispatcher _dispatcher;

        private readonly IContextWrapper _contextWrapper;

        private readonly IConnectionListener _connectionListener;

        private List<INumeratorsAppliedVerification> _verifications = new List<INumeratorsAppliedVerification>();

        public NumeratorsAppliedVerificationService(IContextWrapper contextWrapper, IContextThreadDispatcher dispatcher, IConnectionListener connectionListener)
        {
            _dispatcher = dispatcher;
            _contextWrapper = contextWrapper;
            _connectionListener = connectionListener;
        }

        public Task<bool> VerifyAsync(Guid targetId, CancellationToken cancellationToken)
        {
            var verification = new NumeratorsAppliedVerification(_contextWrapper, _dispatcher, _connectionListener, this);
            // The list keeps the verification referenced until Completed removes it.
            _verifications.Add(verification);
            return verification.VerifyAsync(targetId, cancellationToken);
        }

        public void Completed(INumeratorsAppliedVerification verificator)
        {
            _verifications.Remove(verificator);
        }

        public void Dispose()
        {
            _verifications.Clear();
            // Once disposed the list is null, so VerifyAsync and Completed must not be called
            // afterwards.
            _verifications = null;
        }
    }
}
