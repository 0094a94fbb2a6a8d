/*
 * Packs payload objects into a DMessage's Data byte array with ProtoSerializer and reads them back
 * as a requested type. It also classifies messages by MessageType and picks each message's
 * effective date. Every setter replaces Data as a whole, and the chat setters also copy the chat's
 * Id into ChatId so the payload and ChatId match. Readers deserialize an INMessage's Data, so the
 * caller has to request the type that was written.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.IO;

namespace Welletec.Pilot.Common
{
    public static class DMessageExtensions
    {

        public static void SetTextData(this DMessage message, DTextMessageData data)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, data);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
        }

        public static void SetTextData(this DMessage message, string text, bool isReadOnly = false)
        {
            var data = new DTextMessageData { Text = text, IsReadOnly = isReadOnly };
            SetTextData(message, data);
        }

        public static void SetChatChangeData(this DMessage message, DChatChange chatChange)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, chatChange);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            // Reads chatChange.Chat.Id, so the change must have its Chat set.
            message.ChatId = chatChange.Chat.Id;
        }

        public static void SetChatData(this DMessage message, DChat chat)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, chat);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
            message.ChatId = chat.Id;
        }

        public static T GetMessageData<T>(this INMessage message)
        {
            using (var stream = new MemoryStream(message.Data))
            {
                return ProtoSerializer.Deserialize<T>(stream);
            }
        }

        public static void SetMessageData<T>(this DMessage message, T data)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, data);
                stream.Position = 0;
                message.Data = stream.ToArray();
            }
        }

        public static DateTime GetActualDateTime(this DMessage message)
        {
            // ServerDate is nullable; until it has a value, LocalDate is returned.
            return message.ServerDate ?? message.LocalDate;
        }

        public static DateTime GetActualDateTime(this INMessage message)
        {
            // Goes through the message's Dto to the DMessage overload above.
            return message.Dto.GetActualDateTime();
        }

        public static DChatRelation GetChatRelationData(this INMessage message)
        {
            // GetChatRelationData and GetChatMemberData are fixed-type shortcuts for
            // GetMessageData.
            return message.GetMessageData<DChatRelation>();
        }

        public static DChatMembersData GetChatMemberData(this INMessage message)
        {
            return message.GetMessageData<DChatMembersData>();
        }

        public static bool ShouldGoToChatLastMessage(this INMessage message)
        {
            // True for TextMessage, Location, File and Unknown; every other type returns false,
            // including Encrypted.
            if (message.Type == MessageType.TextMessage || message.Type == MessageType.Location || message.Type == MessageType.File || message.Type == MessageType.Unknown)
                return true;
            return false;
        }

        public static bool IsMessageWithText(this INMessage message)
        {
            // Encrypted counts as a message with text here, although ShouldGoToChatLastMessage
            // returns false for it.
            switch (message.Type)
            {
                case MessageType.TextMessage:
                case MessageType.File:
                case MessageType.Encrypted:
                    return true;
                default:
                    return false;
            }
        }

    }
}
