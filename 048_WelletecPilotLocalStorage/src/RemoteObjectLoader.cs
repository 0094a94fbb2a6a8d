/*
 * Loads objects by id from the server API in one call and returns the API's list directly, with no
 * caching, filtering or error handling.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    public class RemoteObjectLoader: IRemoteObjectLoader
    {
        private readonly IServerApi _api;

        public RemoteObjectLoader(IServerApi api)
        {
            _api = api;
        }

        public List<DObject> GetObjects(Guid[] ids)
        {
            return _api.GetObjects(ids);
        }
    }
}
