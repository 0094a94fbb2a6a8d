/*
 * Mounts an object, by id, onto a mount target at a given version with an id path to show; one
 * method blocks and the other returns a Task.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.ClientCore
{
    public interface IMounter
    {
        void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);
        System.Threading.Tasks.Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version);
    }
}
