/*
 * Internal loader that returns a list of DObject for an array of Guid ids.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface IRemoteObjectLoader
    {
        List<DObject> GetObjects(Guid[] ids);
    }
}
