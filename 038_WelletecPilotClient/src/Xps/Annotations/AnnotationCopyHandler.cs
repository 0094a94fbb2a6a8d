/*
 * Copies the current object's annotations into another version. The constructor wires a finite
 * annotation builder for the source version and passes this handler as its load listener. Copy
 * stores the target version and starts the build. When the listener callback
 * OnAnnotationLoadCompleted arrives, it copies the loaded annotations that the access checker
 * allows editing, using an XpsRender annotations modifier. AnnotationLoadCompleted disposes the
 * builder, and the three chat-message operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Annotations;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class AnnotationCopyHandler : IFiniteAnnotationLoadListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IAnnotationBuilder _builder;
        private readonly IProjectionsRepository _repository;
        private readonly INObject _currentObj;
        private readonly AccessChecker _accessChecker;
        /// <summary>
        /// Holds the target version of the copy. Copy assigns it before calling BuildAnnotations,
        /// so it is already set when OnAnnotationLoadCompleted reads it.
        /// </summary>
        private DateTime _version;

        public AnnotationCopyHandler(DateTime version, IProjectionsRepository repository, INObject currentObj, AccessChecker accessChecker, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            // The builder receives the source version from the constructor, while the target
            // version only arrives later through Copy. Passing this makes the handler the receiver
            // of the builder's load callbacks.
            _builder = new FiniteAnnotationBuilder(repository, dispatcher, currentObj, this, version);
            _repository = repository;
            _currentObj = currentObj;
            _accessChecker = accessChecker;
        }

        public void Copy(DateTime versionCopyTo)
        {
            _version = versionCopyTo;
            _builder.BuildAnnotations();
        }

        public void AddChatMessage(DAnnotationMessage chatMessage)
        {
            throw new NotSupportedException();
        }

        public void DeleteMessage(Guid annotationId, Guid messageGuid)
        {
            throw new NotSupportedException();
        }

        public void EditMessage(DAnnotationMessage chatMessage)
        {
            throw new NotSupportedException();
        }

        public void OnAnnotationLoadCompleted(ICollection<AnnotationContainerWithAttributes> annotationsToDraw, ICollection<Guid> annotationsToErase)
        {
            // The current object is fetched again from the repository by id instead of using the
            // stored instance, so the modifier works on the repository's present projection.
            var currentObj = _repository.GetObject(_currentObj.Id);

            var modifier = new XpsRenderAnnotationsModifier(_repository, _dispatcher, currentObj);
            var containersToCopy = new List<Tuple<AnnotationContainerWithAttributes, bool>>();
            // Only annotationsToDraw is used; annotationsToErase is ignored. An annotation whose
            // object fails CanEdit is skipped silently: with three loaded and one editable, one
            // tuple is copied, and every tuple carries false as its flag.
            foreach (var annotation in annotationsToDraw)
            {
                var obj = _repository.GetObject(annotation.Id);
                if (_accessChecker.CanEdit(obj))
                {
                    containersToCopy.Add(new Tuple<AnnotationContainerWithAttributes, bool>(annotation, false));
                }
            }

            // When no annotation is editable, CopyAnnotations is not called at all.
            if (containersToCopy.Any())
            {
                modifier.CopyAnnotations(containersToCopy, _version);
            }
        }

        public void OnAnnotationUpdated(AnnotationContainerWithAttributes updated)
        {
        }

        public void AnnotationIdListUpdated()
        {
        }

        public void AnnotationLoadCompleted()
        {
            // Once loading ends the builder is released, and any later Copy would call
            // BuildAnnotations on the disposed builder.
            _builder.Dispose();
        }
        public void OnAnnotationSyncStateUpdated(Guid annotationId, SynchronizationState syncState)
        {
        }
    }
}
