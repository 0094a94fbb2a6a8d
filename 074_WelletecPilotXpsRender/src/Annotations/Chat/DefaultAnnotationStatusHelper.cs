using System.Collections.Generic;
using System.Text;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    /// <summary>
    /// The statuses a host offers when its settings name none. The product's own default statuses
    /// did not come with the source, so the list is empty; hosts that read statuses from settings
    /// derive from this class and override GetAnnotationStatuses.
    /// </summary>
    public class DefaultAnnotationStatusHelper : IAnnotationStatusHelper
    {
        public virtual IList<AnnotationStatus> GetAnnotationStatuses()
        {
            return new List<AnnotationStatus>();
        }

        /// <summary>
        /// The icon bytes are the SVG markup in UTF-8, as AnnotationStatus keeps them.
        /// </summary>
        public byte[] GetIcon(string iconSvgString)
        {
            return iconSvgString == null ? null : Encoding.UTF8.GetBytes(iconSvgString);
        }
    }
}
