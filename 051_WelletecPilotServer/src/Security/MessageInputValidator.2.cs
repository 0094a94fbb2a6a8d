/*
 * Validates an incoming message tree before it is used. The message's DTO goes through
 * PersistedInputValidator. The payload is then decoded by message type with bounded
 * deserialization, type-specific limits are applied, and the same checks run recursively on each
 * related message.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Security
{
    internal static class MessageInputValidator
    {
        public static void Validate(INMessage message)
        {
            if (message == null)
                throw new System.ArgumentNullException(nameof(message));

            // The DTO is checked before any payload is decoded, so a bad DTO fails without
            // deserialization work.
            PersistedInputValidator.Validate(message.Dto);
            ValidateData(message, 0);
        }

        private static T Read<T>(INMessage message)
        {
            // A null Data field is decoded as an empty payload. Both the byte count and the
            // nesting depth of the protobuf input are capped.
            return Welletec.Pilot.Transport.BoundedProtoInput.Deserialize<T>(
                message.Data ?? EmptyPayload,
                PersistedInputValidator.MaxBinaryBytes,
                ServerInputLimits.Current.MaxGraphDepth);
        }

        private static void ValidateData(INMessage message, int depth)
        {
            // The top message has depth 0. With MaxGraphDepth 3, related messages nested three
            // levels deep are accepted, and a fourth level throws.
            if (depth > ServerInputLimits.Current.MaxGraphDepth)
                throw new PilotServerException("InputLimitExceeded: message depth.");
            switch (message.Type)
            {
                case MessageType.TextMessage:
                    var text = Read<DTextMessageData>(message);
                    if (text.Text != null && text.Text.Length > ServerInputLimits.Current.MaxMessageTextLength) throw new PilotServerException("Chat message text is too long! Maximum is " + ServerInputLimits.Current.MaxMessageTextLength);
                    PersistedInputValidator.Validate(text);
                    break;
                case MessageType.MessageReaction:
                    var reactions = Read<DMessageReactionData>(message);
                    // These fixed limits allow at most three reactions, and each emoji string can
                    // be at most 16 UTF-16 code units long.
                    if (reactions.Emojis.Count > 3) throw new PilotServerException("Too much reactions. Maximum is " + 3);
                    if (reactions.Emojis.Any(x => x.Length > 16)) throw new PilotServerException("Emoji is too long. Maximum length is " + 16);
                    break;
                case MessageType.ChatCreation:
                    PersistedInputValidator.Validate(Read<DChat>(message));
                    break;
                case MessageType.ChatChanged:
                    PersistedInputValidator.Validate(Read<DChatChange>(message));
                    break;
                case MessageType.ChatMembers:
                    PersistedInputValidator.Validate(Read<DChatMembersData>(message));
                    break;
                case MessageType.ChatRelation:
                    PersistedInputValidator.Validate(Read<DChatRelation>(message));
                    break;
                default:
                    // Any message type without a case is rejected, so a new type must be added
                    // here before it can be accepted.
                    throw new PilotServerException("Unsupported message type.");
            }
            // Related messages are checked only after the parent's own payload has passed.
            if (message.RelatedMessages != null)
                foreach (var related in message.RelatedMessages)
                    ValidateData(related, depth + 1);
        }

        private static readonly byte[] EmptyPayload = new byte[0];
    }
}
