/*
 * Exposes a wrapped IMetricsEvents source under a MEF export of the same interface. It keeps no
 * handler lists of its own. Each event's add and remove accessors pass the handler straight to the
 * matching event of the wrapped object, where handlers are stored and raised. A handler subscribed
 * through this wrapper and one subscribed directly on the wrapped source end up in the same
 * invocation list, and either route can remove it.
 */
using Welletec.Pilot.ServerExtensions.SDK;
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.Server.Extensions.Export
{
    /// <summary>
    /// Registers this class as the IMetricsEvents part that the composition container offers.
    /// </summary>
    [Export(typeof(IMetricsEvents))]
    internal class MetricsEventsExport : IMetricsEvents
    {
        /// <summary>
        /// The only state. Handlers added here are referenced by this object, not by the wrapper,
        /// until they are removed.
        /// </summary>
        private readonly IMetricsEvents _events;

        /// <summary>
        /// The source is not checked for null, so a null source fails only on the first add or
        /// remove.
        /// </summary>
        public MetricsEventsExport(IMetricsEvents events)
        {
            _events = events;
        }

        /// <summary>
        /// Every event below follows this pattern: add attaches to, and remove detaches from, the
        /// same-named event on _events, with no locking added here.
        /// </summary>
        public event EventHandler<ConnectionCountChangedEventArgs> ConnectionCountChanged
        {
            add
            {
                _events.ConnectionCountChanged += value;
            }

            remove
            {
                _events.ConnectionCountChanged -= value;
            }
        }

        /// <summary>
        /// Shares AuthEventArgs with OnAdministratorAuth, so one handler method can be attached to
        /// both.
        /// </summary>
        public event EventHandler<AuthEventArgs> OnUserAuth
        {
            add
            {
                _events.OnUserAuth += value;
            }

            remove
            {
                _events.OnUserAuth -= value;
            }
        }

        public event EventHandler<AuthEventArgs> OnAdministratorAuth
        {
            add
            {
                _events.OnAdministratorAuth += value;
            }

            remove
            {
                _events.OnAdministratorAuth -= value;
            }
        }

        public event EventHandler<SessionEventArgs> OnSessionClosed
        {
            add
            {
                _events.OnSessionClosed += value;
            }

            remove
            {
                _events.OnSessionClosed -= value;
            }
        }

        public event EventHandler<ChangesetEventArgs> OnChangeset
        {
            add
            {
                _events.OnChangeset += value;
            }

            remove
            {
                _events.OnChangeset -= value;
            }
        }

        /// <summary>
        /// Shares LicenseEventArgs with LicenseReleased, so one handler can track both consuming
        /// and releasing.
        /// </summary>
        public event EventHandler<LicenseEventArgs> LicenseConsumed
        {
            add
            {
                _events.LicenseConsumed += value;
            }

            remove
            {
                _events.LicenseConsumed -= value;
            }
        }

        public event EventHandler<LicenseConsumeErrorEventArgs> LicenseConsumeError
        {
            add
            {
                _events.LicenseConsumeError += value;
            }

            remove
            {
                _events.LicenseConsumeError -= value;
            }
        }

        public event EventHandler<LicenseEventArgs> LicenseReleased
        {
            add
            {
                _events.LicenseReleased += value;
            }

            remove
            {
                _events.LicenseReleased -= value;
            }
        }

        public event EventHandler<DatabaseStateChangedEventArgs> DatabaseStateChanged
        {
            add
            {
                _events.DatabaseStateChanged += value;
            }

            remove
            {
                _events.DatabaseStateChanged -= value;
            }
        }

        public event EventHandler<SearchIndexEventArgs> SearchIndexChanged
        {
            add
            {
                _events.SearchIndexChanged += value;
            }

            remove
            {
                _events.SearchIndexChanged -= value;
            }
        }

        /// <summary>
        /// Marked Obsolete, so code using this event gets a compiler warning, but add and remove
        /// still forward to the wrapped source.
        /// </summary>
        [Obsolete]
        public event EventHandler<ChangesetQueuedEventArgs> ChangesetsQueuedForIndex
        {
            add
            {
                _events.ChangesetsQueuedForIndex += value;
            }

            remove
            {
                _events.ChangesetsQueuedForIndex -= value;
            }
        }

        [Obsolete]
        public event EventHandler<ChangesetIndexedEventArgs> ChangesetsIndexed
        {
            add
            {
                _events.ChangesetsIndexed += value;
            }

            remove
            {
                _events.ChangesetsIndexed -= value;
            }
        }

        /// <summary>
        /// Uses the same ChangesetQueuedEventArgs as ChangesetsQueuedForIndex, so one handler can
        /// serve both.
        /// </summary>
        [Obsolete]
        public event EventHandler<ChangesetQueuedEventArgs> FullReindexQueued
        {
            add
            {
                _events.FullReindexQueued += value;
            }

            remove
            {
                _events.FullReindexQueued -= value;
            }
        }

        /// <summary>
        /// Uses the same ChangesetIndexedEventArgs as ChangesetsIndexed, and it is likewise still
        /// forwarded despite Obsolete.
        /// </summary>
        [Obsolete]
        public event EventHandler<ChangesetIndexedEventArgs> FullReindexFinished
        {
            add
            {
                _events.FullReindexFinished += value;
            }

            remove
            {
                _events.FullReindexFinished -= value;
            }
        }

        [Obsolete]
        public event EventHandler<MessagesQueuedForIndexEventArgs> MessagesQueuedForIndex
        {
            add
            {
                _events.MessagesQueuedForIndex += value;
            }

            remove
            {
                _events.MessagesQueuedForIndex -= value;
            }
        }

        /// <summary>
        /// The last forwarded event. A new event on the interface needs its own add and remove pair
        /// here.
        /// </summary>
        [Obsolete]
        public event EventHandler<MessagesIndexedEventArgs> MessagesIndexed
        {
            add
            {
                _events.MessagesIndexed += value;
            }

            remove
            {
                _events.MessagesIndexed -= value;
            }
        }
    }
}
