/*
 * Holds text message content with protobuf-net tags: text, attached relations, extra info and a
 * read-only flag.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Data;
using ProtoBuf;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    [ProtoContract]
    public class PluginTextMessageData : MarshalByRefObject, ITextMessageData
    {
        [ProtoMember(1)]
        public string Text { get; set; }
        [ProtoMember(2)]
        public List<PluginChatRelation> Attachments { get; set; }
        [ProtoMember(3)]
        public string ThirdPartyInfo { get; set; }
        [ProtoMember(4)]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Copies Attachments into a new interface-typed list on each read, so changes to that list
        /// don't reach the stored one.
        /// </summary>
        List<IChatRelation> ITextMessageData.Attachments => new List<IChatRelation>(Attachments);
    }
}
