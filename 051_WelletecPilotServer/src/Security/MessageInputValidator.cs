/*
 * Rejects inbound chat messages whose envelope or payload breaks the server input limits. Validate
 * checks the message DTO first. ValidateData then deserializes the binary payload by message type,
 * applies that type's limits, and recurses into related messages at one more level of depth. Any
 * breach ends in an exception.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Security
{
    static class MessageInputValidator
    {
        public static void Validate(INMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            PersistedInputValidator.Validate(message.Dto);
            ValidateData(message, 0);
        }

        private static void ValidateData(INMessage message, int depth)
        {
            // The top message is at depth 0; with MaxGraphDepth 2, related messages two levels
            // down pass and a third level throws.
            if (depth > Welletec.Pilot.Server.Core.ServerInputLimits.Current.MaxGraphDepth)
                throw new PilotServerException("InputLimitExceeded: message depth.");

            switch (message.Type)
            {
                case MessageType.TextMessage:
                case MessageType.PersonalMessage:
                case MessageType.Assignment:
                {
                    // Text, personal and assignment messages share one payload shape; the text
                    // length is counted in UTF-16 code units and checked before the payload's own
                    // validation.
                    var data = Read<DTextMessageData>(message);
                    if (data.Text != null && data.Text.Length > Welletec.Pilot.Server.Core.ServerInputLimits.Current.MaxMessageTextLength)
                        throw new PilotServerException("Chat message text is too long! Maximum is " + Welletec.Pilot.Server.Core.ServerInputLimits.Current.MaxMessageTextLength);
                    PersistedInputValidator.Validate(data);
                    break;
                }
                case MessageType.UserReaction:
                {
                    var data = Read<DMessageReactionData>(message);
                    // At most 3 reactions, each at most 16 UTF-16 code units long, so a fourth
                    // emoji or a 17-unit emoji is rejected.
                    if (data.Emojis.Count > 3)
                        throw new PilotServerException("Too much reactions. Maximum is " + 3);
                    if (data.Emojis.Any(x => x.Length > 16))
                        throw new PilotServerException("Emoji is too long. Maximum length is " + 16);
                    break;
                }
                case MessageType.ChatCreate:
                    PersistedInputValidator.Validate(Read<DChat>(message));
                    break;
                case MessageType.ChatChange:
                    PersistedInputValidator.Validate(Read<DChatChange>(message));
                    break;
                case MessageType.ChatInvite:
                    PersistedInputValidator.Validate(Read<DChatMembersData>(message));
                    break;
                case MessageType.ChatRelationChange:
                    PersistedInputValidator.Validate(Read<DChatRelation>(message));
                    break;
                case MessageType.ChatLeft:
                case MessageType.ChatRelationResetted:
                    // These types carry no payload, so anything other than null or zero bytes is
                    // refused.
                    if (message.Data != null && message.Data.Length != 0)
                        throw new PilotServerException("Unexpected message payload.");
                    break;
                // Any type not listed above is refused.
                default:
                    throw new PilotServerException("Unsupported message type.");
            }

            if (message.RelatedMessages != null)
                foreach (var related in message.RelatedMessages)
                    ValidateData(related, depth + 1);
        }

        /// <summary>
        /// A null payload is read as zero bytes, and deserialization is capped by the persisted
        /// binary-size limit and the graph-depth limit.
        /// </summary>
        private static T Read<T>(INMessage message)
            => BoundedProtoInput.Deserialize<T>(message.Data ?? EmptyPayload,
                PersistedInputValidator.MaxBinaryBytes, Welletec.Pilot.Server.Core.ServerInputLimits.Current.MaxGraphDepth);

        private static readonly byte[] EmptyPayload = new byte[0];
    }
}
