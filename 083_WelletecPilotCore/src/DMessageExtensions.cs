/*
 * Writes and reads the protobuf-encoded payload of messages. Each setter serialises a value into a
 * byte array stored in Data, and some of them also set Type or ChatId. GetMessageData and its
 * typed wrappers deserialise Data back. The reader must ask for the same type the writer stored,
 * because the bytes carry no type of their own.
 */
using System;
using System.IO;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class DMessageExtensions
    {
        public static void SetTextData(this DMessage message, DTextMessageData data)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, data);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            // Only the text setters set Type; the chat and generic setters leave it as it was.
            message.Type = MessageType.TextMessage;
        }

        public static void SetTextData(this DMessage message, string text)
        {
            // Wraps the bare string in DTextMessageData, so this payload reads back the same way
            // as one from the other overload.
            var data = new DTextMessageData {Text = text};
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, data);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            message.Type = MessageType.TextMessage;
        }

        public static void SetChatChangeData(this DMessage message, DChatChange chatChange)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, chatChange);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            // ChatId is taken from the nested Chat, so chatChange.Chat must be set.
            message.ChatId = chatChange.Chat.Id;
        }

        public static void SetChatData(this DMessage message, DChat chat)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, chat);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            message.ChatId = chat.Id;
        }

        public static T GetMessageData<T>(this INMessage message)
        {
            using (var stream = new MemoryStream(message.Data))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }

        public static void SetMessageData<T>(this DMessage message, T data)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, data);
                stream.Position = 0;
                // Only Data is set here; Type and ChatId are left to the caller.
                message.Data = stream.ToArray();
            }
        }

        public static DateTime GetActualDateTime(this DMessage message)
        {
            // The server date is used when present; otherwise the local date is used.
            return message.ServerDate ?? message.LocalDate;
        }

        public static DateTime GetActualDateTime(this INMessage message)
        {
            // The interface version delegates to the DTO, so both follow one rule.
            return message.Dto.GetActualDateTime();
        }

        public static DChatRelation GetChatRelationData(this INMessage message)
        {
            return message.GetMessageData<DChatRelation>();
        }

        public static DChatMembersData GetChatMemberData(this INMessage message)
        {
            return message.GetMessageData<DChatMembersData>();
        }
    }
}
