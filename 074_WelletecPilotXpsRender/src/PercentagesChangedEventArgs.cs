using System;

namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// Progress of a long job (saving or printing pages as images), in percent.
    /// </summary>
    public class PercentagesChangedEventArgs : EventArgs
    {
        public PercentagesChangedEventArgs(int percentages)
        {
            Percentages = percentages;
        }

        public int Percentages { get; }
    }
}
