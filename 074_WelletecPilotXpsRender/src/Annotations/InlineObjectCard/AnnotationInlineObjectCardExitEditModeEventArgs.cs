/*
 * Carries which annotation left inline card editing and whether it left by canceling or by saving;
 * the card view model raises it through ExitEditMode.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public class AnnotationInlineObjectCardExitEditModeEventArgs : EventArgs
    {
        public Guid AnnotationId { get; }
        public bool IsCanceled { get; }

        public AnnotationInlineObjectCardExitEditModeEventArgs(Guid annotationId, bool isCanceled)
        {
            AnnotationId = annotationId;
            IsCanceled = isCanceled;
        }
    }
}
