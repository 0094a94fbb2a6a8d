/*
 * Gives the server its own ChangesDetector type, passing the object loader, metadata getter and
 * object security unchanged to the base constructor.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;

namespace Welletec.Pilot.Server
{
    class ServerChangesDetector : ChangesDetector
    {
        public ServerChangesDetector(IObjectLoader objectLoader, Func<INMetadata> getMetadata,
            IObjectSecurity objectSecurity) : base(objectLoader, getMetadata, objectSecurity)
        {
        }
    }
}
