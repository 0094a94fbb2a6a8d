/*
 * Forces a full garbage collection through either Invoke overload, then blocks until the finalizer
 * queue has drained. It has no name, caption or icon, always reports itself enabled and visible,
 * and returns no payload.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    internal class CollectGarbageCommand : IPilotStorageCommand
    {
        public Guid CommandId => CommandIds.GcCollect;

        public string CommandName => null;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            GC.Collect();
            // This waits only for finalizers to finish running. Memory held by finalized objects
            // is reclaimed by a later collection, not by this call.
            GC.WaitForPendingFinalizers();
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return null;
        }
    }
}
