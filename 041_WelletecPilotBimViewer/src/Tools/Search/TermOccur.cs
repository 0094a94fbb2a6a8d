/*
 * Two-valued term condition. Must is 0, so an unassigned TermOccur reads as Must.
 */
using System.Runtime.CompilerServices;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    public enum TermOccur
    {
        Must,
        MustNot,
    }
}
