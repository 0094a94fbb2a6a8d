/*
 * Holds a numerator's display name, its configuration string and whether its registration is
 * deferred.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginNumeratorInfo : MarshalByRefObject, INumeratorInfo
    {
        public string DisplayName { get; set; }
        public string Configuration { get; set; }
        public bool IsDeferredRegistration { get; set; }
    }
}
