/*
 * A state listener that also registers further item state listeners and can be disposed.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.PilotStorage
{

    public interface IProjectItemStateChangedNotifier : IProjectItemStateListener, IDisposable
    {
        void AddItemStateListener(IProjectItemStateListener listener);
    }

}
