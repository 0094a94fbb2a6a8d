/*
 * Describes a set of files captured at one time, with the creator, a reason and a read-only file
 * list, passed by reference.
 */
using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginDataFileSnapshot : MarshalByRefObject, IFilesSnapshot
    {
        public DateTime Created { get; set; }
        public int CreatorId { get; set; }
        public string Reason { get; set; }
        public ReadOnlyCollection<IFile> Files { get; set; }
    }
}
