using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// What annotation support needs from the host: the current user, edit rights, change
    /// subscriptions and the discussion history of each annotation.
    /// </summary>
    public partial interface IAnnotationProxy
    {
        string GetUserName();
        string GetUserMark();
        Guid GetUserId();
        bool CanUserEdit(Collection<string> authors);
        bool CanUserEdit(Guid guid);
        void Subscribe(Guid annotationId, object listener);
        void Unsubscribe(Guid annotationId, object listener);
        void GetCorrespondenceAnnotationHistoryIds(Guid annotationId);
        void SetReadedCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds);
        void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId);
        bool IsEnabled { get; set; }
    }
}
