/*
 * Flags, so Increase | Decrease (value 3) allows spinning both ways and None allows neither.
 */
using System;

namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    [Flags]
    public enum ValidSpinDirections
    {
        None = 0,
        Increase = 1,
        Decrease = 2
    }
}
