/*
 * Runs an action unless one is already running through the same instance; such nested calls are
 * silently dropped.
 */
using System;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class ReentrancyBoundary
    {
        private int _count;

        public void NoReentrancy(Action action)
        {
            if (_count > 0)
                return;

            _count++;
            try
            {
                action();
            }
            finally
            {
                _count--;
            }
        }
    }
}
