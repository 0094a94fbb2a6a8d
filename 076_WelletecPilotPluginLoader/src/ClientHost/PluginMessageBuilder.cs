/*
 * Builds a single chat message step by step for plugins. CreateMessage must come first, because
 * every other method reads or writes the message it creates. Each Add step serializes a protobuf
 * payload into the message's Data. Most steps overwrite that payload, while member changes and
 * attachments read the current payload back and extend it. As a result, the order of calls decides
 * what Data finally holds.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using System;
using System.IO;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginMessageBuilder : IMessageBuilder, IDisposable
    {
        private readonly IModifierBackend _backend;
        /// <summary>
        /// This field is null until CreateMessage runs and is replaced on every later CreateMessage
        /// call.
        /// </summary>
        private PluginChatMessage _message;

        public PluginMessageBuilder(IModifierBackend backend)
        {
            _backend = backend;
        }

        public IChatMessage Message => _message;

        public IMessageBuilder CreateMessage(MessageType type, Guid chatId)
        {
            // The message gets a fresh id, the current UTC time, and the current person as
            // creator. Any message built before this call is dropped.
            _message = new PluginChatMessage(new MessageSerializer())
            {
                Id = Guid.NewGuid(),
                ChatId = chatId,
                ClientDateUtc = DateTime.UtcNow,
                CreatorId = _backend.CurrentPerson().Id,
                Type = type,
            };
            return this;
        }

        public IMessageBuilder AddChatCreationData(string name, string description, ChatKind type)
        {
            // The chat takes its id from the message's ChatId, so this step depends on
            // CreateMessage having run.
            var chat = new PluginChat
            {
                CreationDateUtc = DateTime.UtcNow,
                CreatorId = _backend.CurrentPerson().Id,
                Description = description,
                Id = Message.ChatId,
                Name = name,
                Type = type
            };

            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, chat);
                stream.Position = 0;
                _message.Data = stream.ToArray();
            }

            return this;
        }

        public IMessageBuilder AddChatRelation(ChatRelationType relationType, Guid objectId)
        {
            var rel = new PluginChatRelation
            {
                Type = relationType,
                MessageId = _message.Id,
                ObjectId = objectId
            };

            // For a member relation, the serialized relation replaces whatever Data held before.
            if (relationType == ChatRelationType.CHAT_MEMBER)
            {
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, rel);
                    stream.Position = 0;
                    _message.Data = stream.ToArray();
                }
            }

            // Attaching expects Data to already hold text message data, for example after AddText.
            // The attachment is appended to that data's list and the whole payload is
            // reserialized. A null Data makes the MemoryStream constructor throw
            // ArgumentNullException. Relation types other than these two leave Data untouched.
            if (relationType == ChatRelationType.Attach)
            {
                using (var stream = new MemoryStream(_message.Data))
                {
                    var messageData = ProtoSerializer.Deserialize<DTextMessageData>(stream);
                    messageData.Attachments.Add(DataObjects.Convert(rel));
                    using (var attachmentStream = new MemoryStream())
                    {
                        ProtoSerializer.Serialize(attachmentStream, messageData);
                        attachmentStream.Position = 0;
                        _message.Data = attachmentStream.ToArray();
                    }
                }
            }

            return this;
        }

        public IMessageBuilder AddChatMemberData(int personId, bool isNotifiable, bool isAdmin)
        {
            // Changes accumulate across calls. For example, AddChatMemberData(5, true, false)
            // followed by DeleteChatMember(7) leaves Data holding two changes in that order.
            var members = GetChatMembersData();

            members.Changes.Add(new DMemberChange()
            {
                PersonId = personId,
                IsNotifiable = isNotifiable,
                IsAdmin = isAdmin,
            });

            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, members);
                stream.Position = 0;
                _message.Data = stream.ToArray();
            }

            return this;
        }

        /// <summary>
        /// Reads the current payload back as member data so new changes can be appended to it. It
        /// starts empty when nothing has been written yet.
        /// </summary>
        private DChatMembersData GetChatMembersData()
        {
            DChatMembersData members = null;
            if (_message.Data != null)
            {
                using (MemoryStream stream = new MemoryStream(this._message.Data))
                {
                    members = ProtoSerializer.Deserialize<DChatMembersData>(stream);
                }
            }
            else
            {
                members = new DChatMembersData();
            }

            return members;
        }

        public IMessageBuilder DeleteChatMember(int personId)
        {
            var members = GetChatMembersData();

            // A deletion is recorded as a change with only the person id and the deleted flag set.
            // The other flags keep their defaults.
            members.Changes.Add(new DMemberChange()
            {
                PersonId = personId,
                IsDeleted = true
            });

            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, members);
                stream.Position = 0;
                _message.Data = stream.ToArray();
            }

            return this;
        }

        public IMessageBuilder AddText(string text)
        {
            // The text is editable by default.
            return this.AddText(text, false);
        }

        public IMessageBuilder AddText(string text, bool isReadOnly)
        {
            // The text payload replaces any earlier Data. Call AddText before adding attachments,
            // because the Attach relation later reads this payload back.
            var data = new PluginTextMessageData
            {
                Text = text,
                IsReadOnly = isReadOnly
            };

            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, data);
                stream.Position = 0;
                _message.Data = stream.ToArray();
            }

            return this;
        }

        /// <summary>
        /// There is nothing to release, since every stream is disposed within the method that opens
        /// it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
