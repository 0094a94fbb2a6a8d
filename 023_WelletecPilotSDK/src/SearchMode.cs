using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Where a smart folder searches: object attributes, file contents, or both.
    /// </summary>
    [Flags]
    public enum SearchMode
    {
        Attributes = 1,
        Files = 2
    }
}
