/*
 * Wraps a repository object as a data object by building a PObject with the same Id, initialising
 * it from the source, and passing it to DataObjects.Create.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Common
{
    static class ObjectExtensions
    {
        public static IDataObject ToDataObject(this INObject obj, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            // Null input yields null instead of an empty data object.
            if (obj == null)
                return null;

            var pObject = new PObject(obj.Id, repository, dispatcher);
            pObject.Init(obj, true);

            return DataObjects.Create(pObject);
        }
    }
}
