/*
 * Loads objects by delegating each id to a loader function supplied at construction.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class ObjectLoader : IObjectLoader
    {
        private readonly ObjectLoaderDelegate _objectLoader;

        public ObjectLoader(ObjectLoaderDelegate objectLoader)
        {
            _objectLoader = objectLoader;
        }

        public async Task<INObject> LoadObjectAsync(Guid id)
        {
            // Awaits the delegate's task, so its exceptions surface here.
            return await _objectLoader(id);
        }
    }
}
