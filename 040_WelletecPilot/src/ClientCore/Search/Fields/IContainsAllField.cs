using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    /// <summary>
    /// Client-side fields whose matches must contain every given value.
    /// </summary>
    public interface IContainsAllField<T>
    {
        ISearchTerm ContainsAll(params T[] values);
    }
}
