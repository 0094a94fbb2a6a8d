/*
 * Exposes a chat message builder as a MEF export of IMessageBuilder that can be reached across
 * application domains. Every member forwards its call unchanged to the inner builder given to the
 * constructor and returns that builder's result as is.
 */
using System;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    [Export(typeof(IMessageBuilder))]
    public class MessageBuilder : MarshalByRefObject, IMessageBuilder
    {
        private readonly IMessageBuilder _builder;

        public MessageBuilder(IMessageBuilder builder)
        {
            // A null inner builder is rejected here, so the forwarding members can use _builder
            // without checks.
            _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        }

        public IChatMessage Message => _builder.Message;

        public IMessageBuilder CreateMessage(MessageType type, Guid chatId)
        {
            // This returns the inner builder's result rather than this wrapper, so a fluent chain
            // continues on the inner object and not through this proxy.
            return _builder.CreateMessage(type, chatId);
        }

        public IMessageBuilder AddText(string text)
        {
            return _builder.AddText(text);
        }

        public IMessageBuilder AddText(string text, bool isReadOnly)
        {
            return _builder.AddText(text, isReadOnly);
        }

        public IMessageBuilder AddChatCreationData(string name, string description, ChatKind type)
        {
            return _builder.AddChatCreationData(name, description, type);
        }

        public IMessageBuilder AddChatRelation(ChatRelationType relationType, Guid objectId)
        {
            return _builder.AddChatRelation(relationType, objectId);
        }

        public IMessageBuilder AddChatMemberData(int personId, bool isNotifiable, bool isAdmin)
        {
            return _builder.AddChatMemberData(personId, isNotifiable, isAdmin);
        }

        public IMessageBuilder DeleteChatMember(int personId)
        {
            return _builder.DeleteChatMember(personId);
        }
    }
}
