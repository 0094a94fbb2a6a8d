/*
 * Supplies an object's title for binding. The constructor fetches the object from the repository
 * once and subscribes itself for that Id. Each notification then raises PropertyChanged for Title,
 * so bindings read _obj.Title again. Unknown is a shared fallback provider whose Id is Guid.Empty
 * and whose title is fixed text.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore
{
    public class ObjectTitleProvider : PropertyChangedBase, IObjectTitleProvider, IObjectsListener, IDispatchingListener
    {
        private readonly IObject _obj;
        private readonly IContextThreadDispatcher _dispatcher;

        public static readonly IObjectTitleProvider Unknown = new UnknownObjectTitleProvider();

        public ObjectTitleProvider(Guid id, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _obj = repository.GetObject(id);
            _dispatcher = dispatcher;

            repository.Subscribe(new[] { _obj.Id }, this);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public Guid Id
        {
            get { return _obj.Id; }
        }

        public string Title
        {
            get { return _obj.Title; }
        }

        /// <summary>
        /// Ignores which ids changed and the notification type; every call raises the Title change.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            NotifyOfPropertyChange(nameof(Title));
        }

        private class UnknownObjectTitleProvider : PropertyChangedBase, IObjectTitleProvider
        {
            /// <summary>
            /// The title is the localized Unknown text wrapped in angle brackets, and nothing in
            /// this class raises a change notification for it.
            /// </summary>
            private readonly string _title = string.Concat("<", Resources.Unknown, ">");

            public Guid Id
            {
                get { return Guid.Empty; }
            }

            public string Title
            {
                get { return _title; }
            }
        }
    }
}
