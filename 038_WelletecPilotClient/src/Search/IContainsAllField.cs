namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    ///     A collection field on which to create a ContainsAll criterion.
    /// </summary>
    /// <typeparam name="T"> Data type for the field. </typeparam>
    public interface IContainsAllField<T>
    {
        /// <summary>
        /// Matches collections holding every given value.
        /// </summary>
        ISearchTerm ContainsAll(params T[] values);
    }
}
