/*
 * Reads inheritable access records for an object from the caching layer. Writes and removals made
 * through this storage are not kept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class ServerInheritableAccessDataStorage : IInheritableAccessDataStorage
    {
        private readonly ICachingLayer _cachingLayer;

        public ServerInheritableAccessDataStorage(ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
        }

        public Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
        {
            return _cachingLayer.GetInheritableAccessAsync(objId);
        }

        /// <summary>
        /// Values passed here are ignored, so LoadAsync always returns whatever the caching layer
        /// provides.
        /// </summary>
        public void SetValue(Guid objId, List<AccessRecord> value)
        {  }

        public void Remove(Guid obj)
        { }
    }
}
