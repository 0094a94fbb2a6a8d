using System;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// Callbacks from the remark overlay keyed by annotation Guid; OnDeleted carries no id, so the
    /// deleted item is not named here.
    /// </summary>
    public interface IAdornerListener
    {
        /// <summary>
        /// Item selected
        /// </summary>
        /// <param name="annotationId"></param>
        void OnSelected(Guid annotationId);

        /// <summary>
        /// Annotation selected with delay (for objcard show)
        /// </summary>
        /// <param name="annotationId"></param>
        void OnDeferredSelected(Guid annotationId);

        /// <summary>
        /// Annotation deleted
        /// </summary>
        void OnDeleted();

        /// <summary>
        /// Annotation changed (new editing in progress)
        /// </summary>
        /// <param name="annotationId"></param>
        void OnChanged(Guid annotationId);
    }
}
