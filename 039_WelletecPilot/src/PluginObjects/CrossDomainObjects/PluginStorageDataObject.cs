/*
 * Pairs a data object with its storage path, its storage state and whether the path is a
 * directory.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginStorageDataObject : MarshalByRefObject, IStorageDataObject
    {
        public IDataObject DataObject { get; set; }
        public string Path { get; set; }
        public StorageObjectState State { get; set; }
        public bool IsDirectory { get; set; }
    }
}
