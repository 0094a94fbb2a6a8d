/*
 * Exposes the server's metrics events to server extensions through MEF, under the SDK
 * IMetricsEvents contract. The class keeps no handlers of its own: each event accessor passes the
 * handler straight to the wrapped IMetricsEvents instance. An extension's handler is therefore
 * attached to that source and raised by it, with whatever sender and arguments it supplies.
 * Subscriptions last as long as the wrapped source holds them, not as long as this object.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using System.ComponentModel.Composition;


namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(Welletec.Pilot.ServerExtensions.SDK.IMetricsEvents))]
    internal class MetricsEventsExport : Welletec.Pilot.ServerExtensions.SDK.IMetricsEvents
    {
        /// <summary>
        /// Resolves to the same SDK interface as the export contract. This wrapped instance is the
        /// one whose events actually fire.
        /// </summary>
        private readonly IMetricsEvents _events;

        public MetricsEventsExport(Welletec.Pilot.ServerExtensions.SDK.IMetricsEvents events)
        {
            _events = events;
        }

        /// <summary>
        /// Removal is forwarded too, so an extension must pass the same delegate it added for the
        /// unsubscribe to take effect.
        /// </summary>
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ConnectionCountChangedEventArgs> ConnectionCountChanged { add => _events.ConnectionCountChanged += value; remove => _events.ConnectionCountChanged -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.AuthEventArgs> OnUserAuth { add => _events.OnUserAuth += value; remove => _events.OnUserAuth -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.AuthEventArgs> OnAdministratorAuth { add => _events.OnAdministratorAuth += value; remove => _events.OnAdministratorAuth -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.SessionEventArgs> OnSessionClosed { add => _events.OnSessionClosed += value; remove => _events.OnSessionClosed -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ChangesetEventArgs> OnChangeset { add => _events.OnChangeset += value; remove => _events.OnChangeset -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.LicenseEventArgs> LicenseConsumed { add => _events.LicenseConsumed += value; remove => _events.LicenseConsumed -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.LicenseConsumeErrorEventArgs> LicenseConsumeError { add => _events.LicenseConsumeError += value; remove => _events.LicenseConsumeError -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.LicenseEventArgs> LicenseReleased { add => _events.LicenseReleased += value; remove => _events.LicenseReleased -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.DatabaseStateChangedEventArgs> DatabaseStateChanged { add => _events.DatabaseStateChanged += value; remove => _events.DatabaseStateChanged -= value; }
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.SearchIndexEventArgs> SearchIndexChanged { add => _events.SearchIndexChanged += value; remove => _events.SearchIndexChanged -= value; }

        /// <summary>
        /// The Obsolete attribute gives a compiler warning to extensions that subscribe to these
        /// index events. Subscriptions to them are still forwarded like the others.
        /// </summary>
        [System.Obsolete]
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ChangesetQueuedEventArgs> ChangesetsQueuedForIndex { add => _events.ChangesetsQueuedForIndex += value; remove => _events.ChangesetsQueuedForIndex -= value; }
        [System.Obsolete]
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ChangesetIndexedEventArgs> ChangesetsIndexed { add => _events.ChangesetsIndexed += value; remove => _events.ChangesetsIndexed -= value; }
        [System.Obsolete]
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ChangesetQueuedEventArgs> FullReindexQueued { add => _events.FullReindexQueued += value; remove => _events.FullReindexQueued -= value; }
        [System.Obsolete]
        public event System.EventHandler<Welletec.Pilot.ServerExtensions.SDK.ChangesetIndexedEventArgs> FullReindexFinished { add => _events.FullReindexFinished += value; remove => _events.FullReindexFinished -= value; }
        [System.Obsolete]
        public event System.EventHandler<MessagesQueuedForIndexEventArgs> MessagesQueuedForIndex { add => _events.MessagesQueuedForIndex += value; remove => _events.MessagesQueuedForIndex -= value; }
        [System.Obsolete]
        public event System.EventHandler<MessagesIndexedEventArgs> MessagesIndexed { add => _events.MessagesIndexed += value; remove => _events.MessagesIndexed -= value; }
    }
}
