/*
 * Lists filter names and looks up a filter value by name.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.DocumentFilters
{
    public interface IDocumentFiltersListSettings
    {
        IEnumerable<string> FilterNames { get; }

        string TryGetFilterValue(string name);
    }
}
