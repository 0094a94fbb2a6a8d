/*
 * Contract that hands an Action to BeginInvoke and returns no handle or result to the caller.
 */
using System;

namespace Welletec.Pilot.MyAdmin
{
    public interface IDispatcher
    {
        void BeginInvoke(Action action);
    }
}
