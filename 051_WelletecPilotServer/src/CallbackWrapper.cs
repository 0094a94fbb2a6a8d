/*
 * Wraps a closable server callback and forwards each notification to it unchanged, with two
 * additions. Person changesets are first passed to a listener, and asynchronous change errors are
 * logged before forwarding. Subscribing to Closed subscribes directly on the wrapped callback, so
 * handlers see that callback's own close events.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server
{
    class CallbackWrapper : IClosableServerCallback
    {
        private readonly IClosableServerCallback _callback;
        private readonly ICallbackWrapperListener _listener;
        private readonly ILog _logger;

        public CallbackWrapper(IClosableServerCallback callback, ICallbackWrapperListener listener, ILog logger)
        {
            _callback = callback;
            _listener = listener;
            _logger = logger;
        }

        /// <summary>
        /// Returns the inner callback, which bypasses the listener call and logging added by this
        /// wrapper.
        /// </summary>
        public IServerCallback Callback => _callback;

        public event EventHandler Closed
        {
            // The accessors pass the handler straight through; the wrapper keeps no subscription
            // list of its own.
            add => _callback.Closed += value;
            remove => _callback.Closed -= value;
        }

        public void NotifyChangeset(DChangeset changeset)
        {
            _callback.NotifyChangeset(changeset);
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
            _callback.NotifyOrganisationUnitChangeset(changeset);
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
            // The listener runs before the client is notified; if it throws, the client does not
            // receive this changeset.
            _listener.NotifyChangeset(changeset);
            _callback.NotifyPersonChangeset(changeset);
        }

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
            _callback.NotifyDMetadataChangeset(changeset);
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {
            _callback.NotifySearchResult(searchResult);
        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
            _callback.NotifyGeometrySearchResult(searchResult);
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
            _callback.NotifyDNotificationChangeset(changeset);
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            _callback.NotifyCommandResult(requestId, data, result);
        }

        public void NotifyChangeAsyncCompleted(DChangeset changeset)
        {
            _callback.NotifyChangeAsyncCompleted(changeset);
        }

        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception)
        {
            // The exception info is deserialized only for the log entry; the client still receives
            // it in its original serialized form.
            _logger.Error(ProtoExceptionInfo.Deserialize(exception));
            _callback.NotifyChangeAsyncError(identity, exception);
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _callback.NotifyCustomNotification(name, data);
        }

        public void NotifyAccessChangeset(Guid objectId)
        {
        }

        public void NotifySettingsChangeset(string settingKey)
        {
            _callback.NotifySettingsChangeset(settingKey);
        }
    }
}
