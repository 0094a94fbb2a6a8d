/*
 * Timer abstraction in the System.Timers Elapsed event shape, limited to Start, Stop and Elapsed.
 */
using System.Timers;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface ITimer
    {
        event ElapsedEventHandler Elapsed;

        void Start();
        void Stop();
    }
}
