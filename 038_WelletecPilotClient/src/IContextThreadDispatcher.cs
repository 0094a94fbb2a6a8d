/*
 * Declares a single method that hands an action to a dispatcher.
 */
namespace Welletec.Pilot.Client
{
    using System;
    using System.Windows.Threading;

    public interface IContextThreadDispatcher
    {
        void BeginInvoke(Action action);
    }
}
