/*
 * Groups a chat with its last message, unread count, relations and viewer-only flag, for passing
 * by reference across application domains.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginChatInfo : MarshalByRefObject, IChatInfo
    {
        public IChat Chat { get; set; }
        public IChatMessage LastMessage { get; set; }
        public int UnreadMessagesNumber { get; set; }
        public List<IChatRelation> Relations { get; set; }
        public bool IsViewerOnly { get; set; }
    }
}
