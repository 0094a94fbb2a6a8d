namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    ///     A field on which to create a range criterion.
    /// </summary>
    /// <typeparam name="T"> Data type for the field. </typeparam>
    public interface IRangeField<T> : IField
    {
        /// <summary>
        /// Criterion for values between from and to.
        /// </summary>
        ISearchTerm BeInRange(T from, T to);
    }
}
