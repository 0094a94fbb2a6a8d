/*
 * Provides an annotation chat manager that reports chat as disabled: it keeps an empty list of
 * chat models, ignores the annotations it is given and hands out the status helper it was
 * constructed with.
 */
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System.Collections.Generic;
using System.Windows.Annotations;

namespace Welletec.Pilot.XpsViewer.Annotations
{
    internal class AnnotationChatManager : IAnnotationChatManager
    {
        /// <summary>
        /// Returned as-is by AnnotationStatusHelper; the constructor stores it without a null
        /// check.
        /// </summary>
        private readonly DefaultAnnotationStatusHelper _defaultAnnotationStatusHelper;

        public AnnotationChatManager(DefaultAnnotationStatusHelper defaultAnnotationStatusHelper)
        {
            // Created here so AnnotationsChatModels is never null; nothing in this class adds to
            // it.
            AnnotationsChatModels = new List<AnnotationChatModel>();
            _defaultAnnotationStatusHelper = defaultAnnotationStatusHelper;
        }

        public AnnotationChatModel SelectedAnnotationChatModel { get; set; }

        public System.EventHandler<ChatAnnotationMessageSendArgs> SaveMessageEvent { get; set; }

        public System.EventHandler<ChatAnnotationMessageSendArgs> DeleteMessageEvent { get; set; }

        public List<AnnotationChatModel> AnnotationsChatModels { get; private set; }

        public void InitAnnotations(IEnumerable<Annotation> annotations)
        {
        }

        public IAnnotationStatusHelper AnnotationStatusHelper
        {
            get { return _defaultAnnotationStatusHelper; }
        }

        public bool IsEnabled
        {
            // Always false, whatever annotations or models are present.
            get { return false; }
        }

        public void SaveEditedMessage()
        {
        }
    }
}
