using System;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// The ends of a list at which a scroll behaviour acts; Both is Up | Down.
    /// </summary>
    [Flags]
    public enum ScrollDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Both = Up | Down
    }
}
