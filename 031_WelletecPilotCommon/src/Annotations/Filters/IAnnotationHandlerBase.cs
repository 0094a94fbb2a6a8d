namespace Welletec.Pilot.Common.Annotations.Filters
{
    /// <summary>
    /// The part of an annotation handler the filter panel talks to: it hands the panel to the
    /// handler for the shared filters and passes the chosen filter's search string on.
    /// </summary>
    public interface IAnnotationHandlerBase
    {
        /// <summary>
        /// Returns whether the handler has filters to load; they reach the panel later.
        /// </summary>
        bool GetFilterLoader(IAnnotationFilters annotationFilterLoaderCallback);
        void SetAnnotationsFilter(string searchString);
    }
}
