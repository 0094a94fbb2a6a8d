/*
 * Stands in for annotation support with a do-nothing implementation of the manager and listener
 * interfaces. Mutating and selection calls return without effect, creation and helper lookups
 * return null, and store operations report false. The annotation list starts empty. Callers can
 * keep one manager reference without null checks on the manager itself, but must handle the null
 * and false results.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// Use this class when Annotations functionality is not availabile
    /// </summary>
    internal class EmptyManager : IAnnotationManager, IAnnotationManagerListener
    {

        public event EventHandler AnnotationCollectionChanged;
        public event EventHandler<AnnotationAddedEventArgs> AnnnotationAddedOrModified;
        public event EventHandler<AnnotationDeletedEventArgs> AnnotationDeleted;

        #region IAnnotationManager Members

        /// <summary>
        /// Set once in the constructor to an empty list, so readers get an empty sequence rather
        /// than null.
        /// </summary>
        public List<AnnotationInfo> AnnotationInfoList { get; private set; }

        public void EnableAnnotation(bool isReadOnly, IEnumerable<Annotation> newAnnotations, IEnumerable<Guid> annotationsForDeletion)
        {
        }

        public void EnableAnnotation(bool isReadOnly)
        {
        }

        public void DisableAnnotation()
        {
        }

        public void MakeAnnotationCollection(bool needToRemerge, IEnumerable<Annotation> newAnnotations)
        {
        }

        public void SubscribeToAnnotationStore()
        {
        }

        /// <summary>
        /// Returns false so callers learn nothing was stored; the annotation is not kept.
        /// </summary>
        public bool AddAnnotationToStore(Annotation annotation)
        {
            return false;
        }

        public bool EditAnnotaionsOnStore(Annotation annotation)
        {
            return false;
        }

        public void DeleteAnnotationFromStore(Guid annotationId)
        {
        }

        public void Clear()
        {
        }

        /// <summary>
        /// No annotation counts as belonging to this manager.
        /// </summary>
        public bool IsMyAnnotation(Annotation annotation)
        {
            return false;
        }

        /// <summary>
        /// Auto-properties keep whatever is assigned, though nothing in this class reads them.
        /// </summary>
        public bool IsTextStickyNotePopupFocused
        {
            get; set;
        }

        public bool IsAnnotationServiceStarted
        {
            get; set;
        }
        /// <summary>
        /// The setter discards its value, so reads always yield Guid.Empty whatever was assigned.
        /// </summary>
        public Guid TextStickyNoteToFocus
        {
            get
            {
                return Guid.Empty;
            }
            set
            { }
        }

        /// <summary>
        /// Creation methods return null instead of an annotation; check the result before using it.
        /// </summary>
        public Annotation CreateRedPencilAnnotation(DocumentPageView page, Stroke stroke)
        {
            return null;
        }

        public Annotation CreateTextAnnotation(DocumentPageView page, Point position)
        {
            return null;
        }

        public Annotation CreateTextStickyNoteAnnotation()
        {
            return null;
        }

        /// <summary>
        /// No adorner or service helper exists here, so both accessors return null.
        /// </summary>
        public IAnnotationAdornerHelper GetAddornerHelper()
        {
            return null;
        }

        public IAnnotationServiceHelper GetServiceHelper() {
            return null;
        }
        #endregion

        #region IAnnotationQueryHelper
        public void SelectAnnotation(Guid annotationId)
        {
        }

        public void SelectAnnotations(HashSet<Guid> annotationIds)
        {
        }

        public void DeselectAdorners(bool isRedpencilOnly)
        {
        }
        #endregion

        public EmptyManager()
        {
            AnnotationInfoList = new List<AnnotationInfo>();
        }

        /// <summary>
        /// Copying the delegate to a local before the null check keeps a concurrent unsubscribe
        /// from clearing it between test and call; null is passed as the event args.
        /// </summary>
        private void OnAnnotationCollectionChanged()
        {
            var handler = this.AnnotationCollectionChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnAnnnotationAddedOrModified()
        {
            var handler = this.AnnnotationAddedOrModified;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnAnnotationDeleted()
        {
            var handler = this.AnnotationDeleted;
            if (handler != null)
            {
                handler(this, null);
            }
        }
    }


}
