/*
 * Implements IAnnotationStatusHelper with nothing to offer: every call yields an empty status list
 * or no icon.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public class EmptyAnnotationStatusHelper : IAnnotationStatusHelper
    {
        public IList<AnnotationStatus> GetAnnotationStatuses()
        {
            return new List<AnnotationStatus>();
        }

        public byte[] GetIcon(string iconSvgString)
        {
            // Callers get null here, not an empty array, whatever string is passed.
            return null;
        }
    }
}
