/*
 * A no-op IAnnotationProxy: identity queries return empty strings or Guid.Empty, edit checks
 * return false, and subscription and correspondence-history calls do nothing.
 */
namespace Welletec.Pilot.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public partial class EmptyAnnotationProxy : IAnnotationProxy
    {
        public string GetUserName() { return string.Empty; }

        public string GetUserMark() { return string.Empty; }

        public Guid GetUserId() { return Guid.Empty; }

        /// <summary>
        /// Both CanUserEdit overloads return false for any input, including a null or empty authors
        /// collection.
        /// </summary>
        public bool CanUserEdit(Collection<string> authors) { return false; }

        public bool CanUserEdit(Guid guid) { return false; }

        public void Subscribe(Guid annotationId, object listener) { }

        public void Unsubscribe(Guid annotationId, object listener) { }

        public void GetCorrespondenceAnnotationHistoryIds(Guid annotationId) { }
        public void SetReadedCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds) { }
        public void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId) { }
        /// <summary>
        /// IsEnabled is the class's only state; it starts as false, and no other member reads it.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
