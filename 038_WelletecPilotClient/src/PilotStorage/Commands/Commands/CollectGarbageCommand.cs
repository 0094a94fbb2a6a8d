/*
 * Forces a full garbage collection when invoked with either paths or objects, and reports itself
 * enabled and visible for any selection. It has no name, caption or icon, so it is addressed by
 * its CommandIds.GcCollect id.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    class CollectGarbageCommand : IPilotStorageCommand
    {
        public Guid CommandId => ClientCore.PilotStorage.CommandIds.GcCollect;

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
            // Collects all generations and then blocks until the finalizer queue is drained.
            // Objects released by those finalizers are reclaimed by a later collection, not by
            // this one.
            GC.Collect();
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
