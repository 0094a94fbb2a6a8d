/*
 * Prism DelegateCommands for drawing compare areas, switching text, overlay, manual and by-page
 * modes, and moving between differences, plus an event that carries position changes.
 */
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Compare
{
    using System;

    using Microsoft.Practices.Prism.Commands;

    public interface ICompareCommands
    {
        DelegateCommand DrawCommand { get; }
        /// <summary>
        /// Only this command has a setter, so it can be replaced after construction.
        /// </summary>
        DelegateCommand DrawCompareRectCommand { get; set; }

        DelegateCommand CommandTextMode { get; }
        DelegateCommand CommandOverlayMode { get; }
        DelegateCommand CommandManualMode { get; }
        DelegateCommand CommandCompareByPages { get; }

        DelegateCommand CommandNextDifference { get; }
        DelegateCommand CommandPreviousDifference { get; }
        /// <summary>
        /// Generic over string, so the target difference arrives as a string parameter, such as a
        /// bound CommandParameter.
        /// </summary>
        DelegateCommand<string> CommandGoToDifference { get; }

        /// <summary>
        /// Uses CurrentPositionEventArgs, so subscribers get the new position with each change.
        /// </summary>
        event EventHandler<CurrentPositionEventArgs> ChangeCurrentPosition;

    }
}
