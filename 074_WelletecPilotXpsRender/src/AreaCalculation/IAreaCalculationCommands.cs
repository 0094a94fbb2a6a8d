/*
 * Three bindable commands for area, length and chain measurement.
 */
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public interface IAreaCalculationCommands
    {
        ICommand CalculateAreaCommand { get; }
        ICommand CalculateLengthCommand { get; }
        ICommand CalculateChainCommand { get; }
    }
}
