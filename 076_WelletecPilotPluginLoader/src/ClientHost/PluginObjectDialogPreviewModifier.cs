/*
 * Preview modifier that keeps no path itself; SetFilePath passes each path to FilePathChanged
 * subscribers.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginObjectDialogPreviewModifier : IObjectDialogPreviewModifier, IDisposable
    {
        /// <summary>
        /// A public field rather than an event, so outside code can also invoke or replace it.
        /// </summary>
        public EventHandler<ObjectDialogFileChangeEventArgs> FilePathChanged;

        public IObjectDialogPreviewModifier SetFilePath(string path)
        {
            // With no subscriber this does nothing; the path goes on unchecked, even null.
            FilePathChanged?.Invoke(this, new ObjectDialogFileChangeEventArgs(path));
            // Returns itself so calls can be chained.
            return this;
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose() { }
    }

    public class ObjectDialogFileChangeEventArgs : EventArgs
    {
        public ObjectDialogFileChangeEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
