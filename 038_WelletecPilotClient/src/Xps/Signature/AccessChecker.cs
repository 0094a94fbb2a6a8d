/*
 * Answers access questions about one repository object and tells registered listeners when its
 * access changes. The constructor records the current access level and subscribes this instance to
 * repository notifications for the object's id; Notify recomputes access for each notification
 * about that object and calls InvalidateAccess on the listeners only when the level differs from
 * the last one recorded. The Can and Is methods compute access afresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Agreement;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Xps.Signature
{
    // Валидирует доступы IObject для использования в цифровой подписи
    public class AccessChecker : IAccessChecker, IObjectsListener, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IObject _obj;
        private IList<IAccessChangedListener> _listeners;
        private AccessLevel _initialAccessLevel;

        public AccessChecker(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IObject obj)
        {
            _obj = obj;
            _repository = repository;
            _dispatcher = dispatcher;
            _listeners = new List<IAccessChangedListener>();
            _initialAccessLevel = _obj.CalcAccess(_repository);
            SubscribeObjChanged();
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        private void SubscribeObjChanged()
        {
            _repository.Subscribe(new List<Guid> { _obj.Id }, this);
        }

        public bool CanCreateAnnotation(int? annotationTypeId)
        {
            // Creation is allowed only when an annotation type is given, the doc_remarksFolder
            // type exists, and the object permits creating both that folder type and the
            // annotation type, checked in that order.
            if (!annotationTypeId.HasValue)
                return false;

            var annotationsFolderType = _repository.GetType("doc_remarksFolder");
            if (annotationsFolderType == null)
                return false;

            if (!_obj.DemandCreate(_repository, annotationsFolderType.Id))
                return false;

            return _obj.DemandCreate(_repository, annotationTypeId.Value);
        }

        public bool CanEdit(IObject obj)
        {
            var access = obj.CalcAccess(_repository);
            return access.HasFlag(AccessLevel.Edit);
        }

        public bool CanEdit()
        {
            var access = _obj.CalcAccess(_repository);
            return access.HasFlag(AccessLevel.Edit);
        }

        public bool IsSigningAvailable()
        {
            var access = _obj.CalcAccess(_repository);
            return access.HasFlag(AccessLevel.Agreement);
        }

        public bool IsSignRequestCreationAvailable()
        {
            // The helper's message is discarded; only the yes or no answer is returned.
            var (canAttachDoc, message) = AttachDocumentHelper.CanAttachDocuments(new List<IObject> {_obj}, _repository, (AccessLevel)80);
            return canAttachDoc;
        }

        
        public void SubscribeAccessChanged(IAccessChangedListener listener)
        {
            // Listeners are only ever added, the same one may be added twice, and null entries are
            // skipped in Notify.
            _listeners.Add(listener);
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.Object || !ids.Contains(_obj.Id))
                return;

            var currentAccess = _obj.CalcAccess(_repository);
            if (!_initialAccessLevel.Equals(currentAccess))
            {
                foreach (var access in _listeners)
                {
                    access?.InvalidateAccess();
                }
                // Storing the new level means later notifications with unchanged access fire
                // nothing; a change from a level with Edit to one without it invalidates listeners
                // once.
                _initialAccessLevel = currentAccess;
            }
        }
    }
}
