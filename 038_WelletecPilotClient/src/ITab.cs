/*
 * Describes a tab by its title and version and by whether it is in a comparison.
 */
using System;

namespace Welletec.Pilot.Client
{
    public interface ITab
    {
        bool IsInCompare { get; set; }
        string Title { get; }

        string Version { get; }
    }
}
