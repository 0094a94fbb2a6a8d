/*
 * Flags for scroll directions; Both equals Up | Down, so values combine bitwise.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Controls;


namespace Welletec.Pilot.BimViewer.Controls.Tools.Behaviors
{
    [Flags]
    public enum ScrollDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Both = 3
    }
}
