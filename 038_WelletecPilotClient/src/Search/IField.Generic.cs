namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    ///     A field on which to create a search criterion.
    /// </summary>
    /// <typeparam name="T"> Data type for the field. </typeparam>
    public interface IField<T> : IField
    {
        ISearchTerm Be(T value);
    }
}
