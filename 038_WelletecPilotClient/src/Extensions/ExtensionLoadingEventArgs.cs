/*
 * Event data that carries one title string, fixed in the constructor.
 */
using System;

namespace Welletec.Pilot.Client.Extensions
{
    public class ExtensionLoadingEventArgs : EventArgs
    {
        public ExtensionLoadingEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
