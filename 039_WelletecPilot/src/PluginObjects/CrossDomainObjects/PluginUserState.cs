/*
 * Describes a user-defined state: id, name, title, icon bytes, a named colour and a deleted flag.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginUserState : MarshalByRefObject, IUserState
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public byte[] Icon { get; set; }
        public UserStateColorNames Color { get; set; }
        public bool IsDeleted { get; set; }
    }
}
