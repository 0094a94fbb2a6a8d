/*
 * Serializable shape kinds with explicit values 0 to 7, None sitting at zero.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public enum GeometryKind
    {
        None = 0,
        Line = 1,
        Pencil = 2,
        TagCloud = 3,
        Ellipse = 4,
        Rectangle = 5,
        Triangle = 6,
        Polyline = 7
    }
}
