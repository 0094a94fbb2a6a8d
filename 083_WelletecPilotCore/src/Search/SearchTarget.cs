/*
 * Flags for what a search covers; attributes and files together give 3.
 */
using System;

namespace Welletec.Pilot.Core.Search
{
    [Flags]
    public enum SearchTarget
    {
        None = 0,
        Attributes = 1,
        Files = 2
    }
}
