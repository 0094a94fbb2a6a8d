namespace Welletec.Pilot.Common.Annotations.Filters
{
    /// <summary>
    /// One entry of the annotation filter list; Caption is what the user sees.
    /// </summary>
    public interface IAnnotationFilterItem
    {
        string Caption { get; }

        /// <summary>
        /// The search expression the filter applies, as typed in the annotations' search box.
        /// </summary>
        string SearchString { get; }
    }
}
