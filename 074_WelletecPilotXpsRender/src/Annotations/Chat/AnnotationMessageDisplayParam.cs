/*
 * Holds one chat message about an annotation for display. The author id and name, date, text,
 * message and annotation ids, and status are set once in the constructor and never change. Only
 * IsVisible and Viewed can change, and each change is reported through the base class so bound
 * views refresh.
 */
using System;

using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public class AnnotationMessageDisplayParam : PropertyChangedBase
    {
        private bool _isVisible;
        private bool _viewed;

        public AnnotationMessageDisplayParam(string userName, DateTime date, string remark, Guid id, Guid annotationId,
                                             AnnotationStatus status, bool viewed, Guid authorUserId)
        {
            UserId = authorUserId;
            // Viewed is assigned through its property, so construction already raises one change
            // notification; IsVisible starts false.
            Viewed = viewed;
            UserName = userName;
            Date = date;
            Remark = remark;
            Id = id;
            AnnotationId = annotationId;
            Status = status;
        }

        public Guid UserId { get; }
        public string UserName { get; }
        public DateTime Date { get; }
        public string Remark { get; }
        public Guid Id { get; }
        public Guid AnnotationId { get; }
        public AnnotationStatus Status { get; }
        /// <summary>
        /// The setter notifies on every assignment, including when the value is unchanged.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool Viewed
        {
            get => _viewed;
            set
            {
                _viewed = value;
                NotifyOfPropertyChange(() => Viewed);
            }
        }   
    }
}
