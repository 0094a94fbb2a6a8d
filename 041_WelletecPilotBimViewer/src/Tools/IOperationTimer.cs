/*
 * Declares a timer that can be started and stopped, raises Tick, and reports through IsEnabled
 * whether it is on.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools
{
    public interface IOperationTimer
    {
        event EventHandler Tick;

        void Start();

        void Stop();

        bool IsEnabled { get; }
    }
}
