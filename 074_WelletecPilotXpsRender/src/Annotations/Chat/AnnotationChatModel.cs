using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    /// <summary>
    /// Chat of one annotation: the annotation whose messages it shows and the message being
    /// edited. A new annotation or a change of edit mode asks the views to show the messages again.
    /// </summary>
    public class AnnotationChatModel : PropertyChangedBase, IAnnotationChatModel, IEditModeChanger
    {
        private AnnotationContainerWithAttributes _annotation;

        public AnnotationChatModel(AnnotationContainerWithAttributes annotation, bool isReadOnly)
        {
            _annotation = annotation;
            IsReadOnly = isReadOnly;
        }

        public event EventHandler OnUpdateMessages;

        public bool IsReadOnly { get; }

        public bool IsEditMode { get; private set; }

        /// <summary>
        /// The time of the message in edit mode; meaningless while IsEditMode is false.
        /// </summary>
        public DateTime EditedMessageTime { get; private set; }

        public AnnotationContainerWithAttributes Annotation
        {
            get { return _annotation; }
            set
            {
                _annotation = value;
                NotifyOfPropertyChange(() => Annotation);
                OnUpdateMessages?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetEditMode(bool isEditMode, DateTime messageTime)
        {
            // A read-only chat never enters edit mode.
            IsEditMode = isEditMode && !IsReadOnly;
            EditedMessageTime = messageTime;
            NotifyOfPropertyChange(() => IsEditMode);
            OnUpdateMessages?.Invoke(this, EventArgs.Empty);
        }
    }
}
