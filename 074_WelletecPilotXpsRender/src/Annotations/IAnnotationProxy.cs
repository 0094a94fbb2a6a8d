/*
 * Declares the contract that annotation code uses to learn the current user's name, mark and id,
 * to check edit rights by annotation or Guid, and to handle correspondence history per annotation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationProxy
    {
        string GetUserName();
        string GetUserMark();
        Guid GetUserId();
        bool CanUserEdit(Annotation annotation);
        bool CanUserEdit(Guid guid);
        /// <summary>
        /// Subscribe and Unsubscribe are keyed by the same pair of annotation id and listener
        /// object.
        /// </summary>
        void Subscribe(Guid annotationId, object listener);
        void Unsubscribe(Guid annotationId, object listener);
        void GetCorrespondenceAnnotationHistoryIds(Guid annotationId);
        void SetReadedCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds);
        void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId);
    }
}
