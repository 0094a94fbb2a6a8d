/*
 * Holds a request to select an annotation adorner, with flags for opening its popup and for
 * suppressing navigation to its page.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class AnnotationAdornerSelectionRequest
    {
        public AnnotationContainerWithAttributes Annotation { get; }
        public int MarkupId { get; }

        public AnnotationContainer Markup { get; }
        public bool OpenPopup { get; }

        public bool SuppressPageNavigation { get; }

        /// <summary>
        /// Targets by annotation and markup id; Markup stays null.
        /// </summary>
        public AnnotationAdornerSelectionRequest(AnnotationContainerWithAttributes annotation, int markupId, bool openPopup, bool suppressPageNavigation)
        {
            Annotation = annotation;
            MarkupId = markupId;
            OpenPopup = openPopup;
            SuppressPageNavigation = suppressPageNavigation;
        }

        /// <summary>
        /// Targets by markup; Annotation stays null and MarkupId stays 0.
        /// </summary>
        public AnnotationAdornerSelectionRequest(AnnotationContainer markup, bool openPopup, bool suppressPageNavigation)
        {
            Markup = markup;
            OpenPopup = openPopup;
            SuppressPageNavigation = suppressPageNavigation;
        }
    }
}
