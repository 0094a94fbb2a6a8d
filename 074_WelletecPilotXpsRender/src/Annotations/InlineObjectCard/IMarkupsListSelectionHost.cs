/*
 * Receives one markup selection change as an annotation Guid, an int markup id and the new
 * selected state.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public interface IMarkupsListSelectionHost
    {
        void OnMarkupSelectionChanged(Guid annotationId, int markupId, bool isSelected);
    }
}
