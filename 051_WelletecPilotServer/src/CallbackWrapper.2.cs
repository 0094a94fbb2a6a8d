/*
 * Wraps an IClosableServerCallback and passes each notification straight through to it, with two
 * additions. Person changesets are reported to a listener first, and asynchronous change errors
 * are logged before being forwarded. The Closed event is not re-raised: subscribing or
 * unsubscribing on the wrapper attaches the handler directly to the inner callback.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using log4net;
using System;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Implement a "middleware" wrapper around a <see cref="IClosableServerCallback"/>.
    /// </summary>
    /// <remarks>
    /// Notify all about changes on callback application side
    /// </remarks>
    internal class CallbackWrapper : IClosableServerCallback
    {
        private readonly IClosableServerCallback _callback;       // a managed callback object
        private readonly ICallbackWrapperListener _listener;      // a class listening about changes on layer above
        private readonly ILog _logger;

        public CallbackWrapper(IClosableServerCallback callback, ICallbackWrapperListener listener, ILog logger)
        {
            _callback = callback;
            _listener = listener;
            _logger = logger;
        }

        // Ipmlement a IClosableServerCallback

        /// <summary>
        /// Original server callback
        /// </summary>
        public IServerCallback Callback => _callback;

        public event EventHandler Closed
        {
            add
            {
                // Handlers go onto the inner callback, so they fire whenever it raises Closed. The
                // wrapper takes no part in raising it.
                _callback.Closed += value;
            }
            remove
            {
                _callback.Closed -= value;
            }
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
            // The listener is told before the client. If the listener throws, the client never
            // receives this changeset.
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
            // The transport form of the exception is turned back into an exception only for the
            // log. The client still receives the original ProtoExceptionInfo.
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
