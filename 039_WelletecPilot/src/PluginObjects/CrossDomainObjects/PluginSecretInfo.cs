/*
 * Says whether an object is secret, and records the parent id, the person id and the time of the
 * last secret change.
 */
using System;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginSecretInfo : MarshalByRefObject, ISecretInfo
    {
        public Guid SecretParentId { get; set; }
        public int SecretChangedBy { get; set; }
        public DateTime SecretChangedTimestamp { get; set; }
        public bool IsSecret { get; set; }
    }
}
