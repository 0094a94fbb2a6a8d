/*
 * Wraps invoking an action through a dispatcher behind one method.
 */
using System;

namespace Welletec.Pilot.DocumentComparer
{
    public interface IDispatcher
    {
        void Invoke(Action callback);
    }
}
