/*
 * Wraps another object loader and passes each loaded object through a staleness check against a
 * LastChange stamp fixed at construction, throwing ConcurrentObjectChangeException rather than
 * returning a newer object.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    // Loader wrapper that checks, whether object was changed since last loading by user or not
    internal class ConcurrentObjectLoader : IObjectLoader
    {
        private readonly IObjectLoader _loader;
        private readonly long _lastChange;

        public ConcurrentObjectLoader(IObjectLoader loader, long lastChange)
        {
            _loader = loader;
            _lastChange = lastChange;
        }

        private void Validate(INObject obj)
        {
            // A null result is returned unchecked, and an equal stamp passes: with _lastChange 10,
            // an object at 10 loads and one at 11 throws.
            if (obj is not null && obj.LastChange > _lastChange)
            {
                throw new ConcurrentObjectChangeException();
            }
        }

        public async Task<INObject> LoadObjectAsync(Guid id)
        {
            INObject obj = await _loader.LoadObjectAsync(id);
            Validate(obj);
            return obj;
        }
    }
}
