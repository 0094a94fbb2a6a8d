/*
 * Represents a chat message whose payload stays as raw bytes in Data and is decoded on request
 * through the serializer supplied at construction.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginChatMessage : MarshalByRefObject, IChatMessage
    {
        protected readonly IMessageSerializer _serializer;

        public PluginChatMessage(IMessageSerializer serializer)
        {
            _serializer = serializer;
        }

        public Guid Id { get; set; }
        public byte[] Data { get; set; }
        public int CreatorId { get; set; }
        public DateTime? ServerDateUtc { get; set; }
        public DateTime ClientDateUtc { get; set; }
        public Guid ChatId { get; set; }
        public Guid? RelatedMessageId { get; set; }

        public MessageType Type { get; set; }
        public IReadOnlyCollection<IChatMessage> RelatedMessages { get; set; }

        /// <summary>
        /// Each call decodes Data afresh through the serializer and nothing is cached, so T has to
        /// match the type the bytes were written as.
        /// </summary>
        public T GetData<T>()
        {
            return _serializer.Deserialize<T>(Data);
        }
    }
}
