/*
 * Contract exposing the searches host through a read-only property.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchIndexUpdater
    {
        ISearchesHost SearchesHost { get; }
    }
}
