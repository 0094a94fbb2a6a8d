/*
 * Mounts an object into a chosen MountTarget at a given version, in synchronous and Task-based
 * forms; pathToShow is a list of object ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IMounter
    {
        void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);

        Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);
    }
}
