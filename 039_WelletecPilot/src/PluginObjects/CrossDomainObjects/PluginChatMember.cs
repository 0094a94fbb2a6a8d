/*
 * Describes a person's membership in a chat: admin, notification, deleted and viewer-only flags
 * and the UTC update time, passed by reference across domains.
 */
using System;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginChatMember : MarshalByRefObject, IChatMember
    {
        public Guid ChatId { get; set; }
        public int PersonId { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsNotifiable { get; set; }
        public DateTime DateUpdatedUtc { get; set; }
        public bool IsViewerOnly { get; set; }
    }
}
