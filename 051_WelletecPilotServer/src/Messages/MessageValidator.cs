/*
 * Checks incoming chat messages before they are processed, and checks read access to a chat.
 * ValidateAsync first validates the raw input and loads the sender's own view of the chat. For
 * every message type except Poco, it then requires that the chat exists, that the sender belongs
 * to a group chat, and that the object behind an object-related chat exists. After that it applies
 * rules for each message type, looking up members or earlier messages through the storage reader
 * as needed. Each failed rule is reported by throwing a Pilot server exception rather than by
 * returning a value.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server.Messages
{
    public class MessageValidator
    {
        /// <summary>
        /// Returns normally only when every check that applies to the message type passes; the
        /// getObj delegate is used only to resolve the object behind an object-related chat.
        /// </summary>
        public static async Task ValidateAsync(INMessage message,IMessageStorageReader storage, Func<Guid, Task<DObject>> getObj)
        {
            MessageInputValidator.Validate(message);
            // The result is the chat as seen by the message creator, and its IsMember, IsAdmin and
            // IsLastAdmin flags drive the permission checks below.
            DPersonChat currentChat = await storage.SelectChatAsync(message.ChatId, message.CreatorId);
            // Poco messages skip the chat-existence, membership and related-object checks.
            if (message.Type != MessageType.Poco)
            {
                if (currentChat == null) throw new PilotServerNotFoundException("Chat not found");

                // In a group chat, the chat's creator may post even when not listed as a member;
                // anyone else must be a member.
                if (currentChat.DChat.Type == ChatKind.Group && !(message.CreatorId == currentChat.DChat.CreatorId) && !currentChat.IsMember) throw new PilotServerAccessDeniedException("You are not a member of the chat.");
                // An object-related chat shares its id with its object, so the object is looked up
                // by ChatId.
                if (currentChat.DChat.Type == ChatKind.ObjectRelated) await ValidateObjectRelatedChatAsync(message, getObj);
            }

            switch (message.Type)
            {
                case MessageType.EditChat:
                    DChatChange chatChange = message.GetMessageData<DChatChange>();
                    // A chat edit may change other properties, but the new chat type must match
                    // the stored type.
                    if (currentChat.DChat.Type != chatChange.Chat.Type) throw new PilotServerException("Impossible to change chat type");
                    ValidateAdminPermissions(message, currentChat);
                    break;
                case MessageType.EditMembers:
                    DChatMembersData data = message.GetMessageData<DChatMembersData>();

                    if (currentChat.DChat.Type == ChatKind.Group)
                    {
                        foreach (DMemberChange member in data.Changes)
                        {
                            // Each change is compared with the stored member record of the person
                            // it targets, not with the sender's record.
                            DChatMember currentMember = await storage.GetChatMemberAsync(message.ChatId, member.PersonId);

                            // Adding someone who is not yet a member needs admin rights. Later
                            // entries in Changes are still examined.
                            if (currentMember == null)
                            {
                                ValidateAdminPermissions(message, currentChat);
                                continue;
                            }
                            
                            // Leaving a chat yourself needs no rights, but removing someone else
                            // needs admin rights.
                            if (member.IsDeleted == true)
                            {
                                if (message.CreatorId != member.PersonId)
                                {
                                    ValidateAdminPermissions(message, currentChat);
                                }
                            }

                            // A notification flag is only treated as a change when it is given and
                            // differs from the stored value. Only the person themselves may change
                            // it, and not after they have been removed.
                            if (member.IsNotifiable != null && member.IsNotifiable != currentMember.IsNotifiable)
                            {
                                if (member.PersonId != message.CreatorId) throw new PilotServerAccessDeniedException("Impossible to change notifications to another person");
                                if (currentMember.IsDeleted) throw new PilotServerException("Impossible to change notifications");
                            }

                            // A non-admin cannot promote themselves. Promoting others needs admin
                            // rights.
                            if (!currentMember.IsAdmin && member.IsAdmin == true &&
                                (message.CreatorId == member.PersonId || !currentChat.IsAdmin)) throw new PilotServerAccessDeniedException("You do not have permission to make the change");

                            // Demoting an active admin needs admin rights and is refused when the
                            // sender's chat record reports they are the last admin.
                            if (currentMember.IsAdmin && member.IsAdmin == false && !currentMember.IsDeleted)
                            {
                                ValidateAdminPermissions(message, currentChat);
                                if (currentChat.IsLastAdmin) throw new PilotServerException("It is impossible to leave the chat without administrator");
                            }
                        }
                    }

                    if (currentChat.DChat.Type == ChatKind.Personal)
                    {
                        // Each change whose PersonId is not among the stored members counts as a
                        // newly added member. For example, with 1 stored member and one new person
                        // the total is 2, which is accepted; with 2 stored members and one new
                        // person the total is 3, which is rejected.
                        var members = await storage.GetChatMembersAsync(message.ChatId, default, false, false);
                        var addedMembers = data.Changes.Where(m => members.FirstOrDefault(existingMember => existingMember.PersonId== m.PersonId) == null).ToList();

                        if (addedMembers.Count + members.Count > 2) throw new PilotServerException("Impossible to add new member to personal chat");
                        // Any removal in a personal chat is refused, whether it targets yourself
                        // or another person.
                        if (data.Changes.Any(member => member.IsDeleted == true)) throw new PilotServerException("It is impossible to leave a personal chat");
                    }
                    break;
                case MessageType.Text:
                    DTextMessageData messageData = message.GetMessageData<DTextMessageData>();
                    string messageText = messageData.Text;
                    // Null text passes, and text exactly at the configured maximum length is
                    // accepted.
                    if (messageText != null && messageText.Length > ServerInputLimits.Current.MaxMessageTextLength)
                        throw new PilotServerException($"Chat message text is too long! Maximum is {ServerInputLimits.Current.MaxMessageTextLength}");
                    break;
                case MessageType.ChatRelation:
                    if (currentChat.DChat.Type == ChatKind.ObjectRelated)
                    {
                        DChatRelation relationData = message.GetChatRelationData();
                        // Only Object-type relations are checked, and they must point at the
                        // object whose id the chat shares.
                        if (relationData.Type == ChatRelationType.Object && relationData.ObjectId != currentChat.DChat.Id)
                            throw new PilotServerException("Object related chat id must be equal to object id.");
                    }
                    break;
                case MessageType.EditTextMessage:
                    // An edit must name the message it replaces; that message must exist, must not
                    // be read-only and must have been created by the same person.
                    if (!message.RelatedMessageId.HasValue)
                        throw new PilotServerException("EditTextMessage should have RelatedMessageId");
                    DMessage related = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                    if (related == null) throw new PilotServerNotFoundException("Edited message not found.");
                    DTextMessageData messageData2 = ((INMessage)related).GetMessageData<DTextMessageData>();
                    if (messageData2 == null) throw new PilotServerException("Unable to read TextMessage data");
                    if (messageData2.IsReadOnly) throw new PilotServerException("TextMessage is read only.");
                    if (related.CreatorId != message.CreatorId)
                        throw new PilotServerAccessDeniedException("Impossible to edit someones else message.");
                    break;
                case MessageType.MessageReaction:
                    if (!message.RelatedMessageId.HasValue)
                        throw new PilotServerException("MessageReaction should have RelatedMessageId");
                    DMessage reacted = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                    // A reaction must target an existing message in the same chat, and that
                    // message must be plain text or a text edit.
                    if (reacted == null || reacted.ChatId != message.ChatId)
                        throw new PilotServerException("Reacted message not found in the chat.");
                    if (reacted.Type != MessageType.Text && reacted.Type != MessageType.EditTextMessage)
                        throw new PilotServerException("Impossible to react to this message.");
                    if (message.Data == null)
                        throw new PilotServerException("Unable to read MessageReaction data");
                    // The emoji payload is checked by MessageReactions.IsValidReactionData after
                    // the Data null check.
                    if (!MessageReactions.IsValidReactionData(message.GetMessageData<DMessageReactionData>().Emojis))
                        throw new PilotServerException("Invalid reaction emoji.");
                    break;
            }
        }

        /// <summary>
        /// Throws a dedicated not-found exception so the missing related object can be told apart
        /// from a missing chat.
        /// </summary>
        private static async Task ValidateObjectRelatedChatAsync(INMessage message, Func<Guid, Task<DObject>> getobj)
        {
            DObject obj = await getobj(message.ChatId);
            if (obj == null) throw new PilotServerRelatedChatObjectNotFoundException("Related object does not exists.");
        }

        /// <summary>
        /// Checks the admin flag on the sender's own chat record, which was loaded with the
        /// message's CreatorId.
        /// </summary>
        private static void ValidateAdminPermissions(INMessage message, DPersonChat chat)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (!chat.IsAdmin) throw new PilotServerAccessDeniedException("You do not have permission to change this chat");
        }

        /// <summary>
        /// Сheck that the person has permission to read messages from the chat.
        /// </summary>
        /// <param name="chatId">chatId</param>
        /// <param name="isUserInChat">Delegate that sets the presence of the user in the chat.</param>
        /// <param name="getChat">Delegate,полученние чата.</param>
        /// <param name="currentPersonId">Authorized user Id.</param>
        /// <exception cref="PilotServerAccessDeniedException">Access violation check.</exception> 
        public static async Task ValidateReadAccessAsync(
            Guid chatId,
            Func<Task<bool>> isUserInChat,
            Func<Task<DChat>> getChat,
            int currentPersonId)
        {
            // An empty chat id returns at once, with no membership check.
            if (chatId == Guid.Empty) return;

            if (!await isUserInChat())
            {
                var chat = await getChat();

                // If the chat cannot be loaded, the method returns without denying access.
                if (chat == null) return;

                // A non-member is let through only for a personal chat that they created; all
                // other cases are denied.
                if (chat.Type != ChatKind.Personal || chat.CreatorId != currentPersonId)
                    throw new PilotServerAccessDeniedException("Access denied: you are not a chat member.");
            }
        }
    }
}
