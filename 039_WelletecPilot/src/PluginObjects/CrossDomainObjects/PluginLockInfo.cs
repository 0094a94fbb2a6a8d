/*
 * Reports an object's lock state together with the time and the person id attached to it.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginLockInfo : MarshalByRefObject, ILockInfo
    {
        public LockState State { get; set; }
        public DateTime Date { get; set; }
        public int PersonId { get; set; }
    }
}
