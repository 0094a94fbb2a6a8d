/*
 * Runs an action only when this instance is not already running one, so nested calls are silently
 * skipped.
 */
using System;

namespace Welletec.Pilot.Client.Controls
{
    internal class ReentrancyBoundary
    {
        private int _count;

        public void NoReentrancy(Action action)
        {
            if (_count > 0)
            {
                return;
            }

            _count++;
            try
            {
                action();
            }
            finally
            {
                // Runs in finally so an exception from the action does not leave the boundary
                // closed.
                _count--;
            }
        }
    }
}
