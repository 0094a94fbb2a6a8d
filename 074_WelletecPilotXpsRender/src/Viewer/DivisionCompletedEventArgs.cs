/*
 * Event data for a finished division: whether it failed, plus the loading callback the caller
 * passed in.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DivisionCompletedEventArgs : EventArgs
    {
        public bool HasError;
        public Action<Task> LoadingCallback;

        public DivisionCompletedEventArgs(bool hasError)
        {
            HasError = hasError;
        }
    }
}
