/*
 * Wraps one integer progress value, stored unchecked at construction and read-only afterward, as
 * event data.
 */
using System;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class SaveAsImageProgressChangedEventArgs : EventArgs
    {
        public int Progress { get; private set; }

        public SaveAsImageProgressChangedEventArgs(int progress)
        {
            Progress = progress;
        }
    }
}
