/*
 * A change detector for the server that adds nothing and passes its loader, metadata source and
 * security arguments to ChangesDetector.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;

namespace Welletec.Pilot.Server
{
    class ServerChangesDetector : ChangesDetector
    {
        public ServerChangesDetector(IObjectLoader objectLoader, Func<INMetadata> getMetadata, IObjectSecurity objectSecurity)
            : base(objectLoader, getMetadata, objectSecurity)
        {

        }
    }
}
