/*
 * Supplies the available annotation statuses and turns an SVG string into icon bytes.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public interface IAnnotationStatusHelper
    {
        IList<AnnotationStatus> GetAnnotationStatuses();

        byte[] GetIcon(string iconSvgString);
    }
}
