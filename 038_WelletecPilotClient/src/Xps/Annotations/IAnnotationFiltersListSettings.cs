using System.Collections.Generic;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    /// <summary>
    /// The saved annotation filters of one settings key: the common list and the user's own, each
    /// by filter name.
    /// </summary>
    public interface IAnnotationFiltersListSettings
    {
        IDictionary<string, string> CommonFilters { get; }

        IDictionary<string, string> PersonalFilters { get; }
    }
}
