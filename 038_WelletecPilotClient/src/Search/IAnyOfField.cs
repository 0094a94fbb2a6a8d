namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    ///     A field on which to create a search criterion.
    /// </summary>
    /// <typeparam name="T"> Data type for the field. </typeparam>
    public interface IAnyOfField<T>
    {
        /// <summary>
        /// Matches when the field equals any given value.
        /// </summary>
        ISearchTerm BeAnyOf(params T[] values);
    }
}
