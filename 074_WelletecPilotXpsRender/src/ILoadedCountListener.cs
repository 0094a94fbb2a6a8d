/*
 * Reports loaded and full counts and raises an event carrying an int when the count changes.
 */
using System;

namespace Welletec.Pilot.XpsRender
{
    public interface ILoadedCountListener
    {
        int LoadedCount { get; }
        int FullCount { get; }
        event EventHandler<int> CountChanged;
    }
}
