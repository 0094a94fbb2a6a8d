/*
 * Checks an incoming chat message against the sender's rights and the stored chat state before it
 * is accepted. It throws a Pilot server exception at the first broken rule and returns normally
 * otherwise. ValidateAsync first runs the generic input checks and loads the chat as seen by the
 * creator. It then confirms the chat exists, that the sender may post in a group chat, and that an
 * object-related chat's object exists, before applying rules for each message type. Admin checks
 * go through ValidateAdminPermissions, which reads only the sender's flags on that loaded chat;
 * ValidateReadAccessAsync is a separate gate for reading a chat.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server.Messages
{
    public class MessageValidator
    {
        /// <summary>
        /// Storage calls are awaited one after another and the first failing rule ends the call.
        /// Message types with no case in the switch, such as ChatCreation and Notification, get
        /// only the common checks above it. getObj resolves an object by id and is only called for
        /// object-related chats.
        /// </summary>
        public static async Task ValidateAsync(INMessage message, IMessageStorageReader storage, Func<Guid, Task<DObject>> getObj)
        {
            MessageInputValidator.Validate(message);
            // The chat is looked up from the creator's point of view, so IsMember, IsAdmin and
            // IsLastAdmin describe the sender. ChatCreation is the one type allowed to name a
            // chat that does not exist yet.
            var currentChat = await storage.SelectChatAsync(message.ChatId, message.CreatorId);
            if (message.Type != MessageType.ChatCreation)
            {
                if (currentChat == null)
                    throw new PilotServerNotFoundException("Chat not found");

                // In a group chat the chat's creator may post without a member row, and anyone
                // else must be a member. Personal and object-related chats skip this membership
                // test.
                if (currentChat.DChat.Type == ChatKind.Group && message.CreatorId != currentChat.DChat.CreatorId && !currentChat.IsMember)
                    throw new PilotServerAccessDeniedException("You are not a member of the chat.");

                if (currentChat.DChat.Type == ChatKind.ObjectRelated)
                {
                    // The chat id is passed as the object id, so a missing object rejects every
                    // message type sent to such a chat.
                    await ValidateObjectRelatedChatAsync(message, getObj);
                }
            }

            switch (message.Type)
            {
                case MessageType.ChatChanged:
                    // currentChat cannot be null here, because only ChatCreation skips the
                    // existence check. The chat type is fixed; every other change needs the sender
                    // to be an admin.
                    var chatChange = message.GetMessageData<DChatChange>();
                    if (currentChat.DChat.Type != chatChange.Chat.Type)
                        throw new PilotServerException("Impossible to change chat type");
                    ValidateAdminPermissions(message, currentChat);
                    break;

                case MessageType.ChatMembers:
                    var memberChanges = message.GetMessageData<DChatMembersData>();

                    // Each change in the batch is checked on its own, and one failing change
                    // rejects the whole message.
                    if (currentChat.DChat.Type == ChatKind.Group)
                    {
                        foreach (var member in memberChanges.Changes)
                        {
                            // A person who is not yet a member is being added, which needs an
                            // admin. The checks below do not apply to this change; the remaining
                            // changes in the batch are still checked.
                            var chatMember = await storage.GetChatMemberAsync(message.ChatId, member.PersonId);
                            if (chatMember == null)
                            {
                                ValidateAdminPermissions(message, currentChat);
                                continue;
                            }

                            // Removing someone else needs admin rights; members may remove
                            // themselves without them.
                            if (member.IsDeleted != null && member.IsDeleted.Value && message.CreatorId != member.PersonId)
                                ValidateAdminPermissions(message, currentChat);

                            // Only the person may toggle their own notification flag, and not once
                            // they have been removed. Sending the value already stored is not a
                            // change and passes.
                            if (member.IsNotifiable != null && member.IsNotifiable != chatMember.IsNotifiable)
                            {
                                if (member.PersonId != message.CreatorId)
                                    throw new PilotServerAccessDeniedException("Impossible to change notifications to another person");

                                if (chatMember.IsDeleted)
                                    throw new PilotServerException("Impossible to change notifications");
                            }

                            // Promoting a non-admin needs the sender to be an admin, and nobody
                            // may promote themselves.
                            if (!chatMember.IsAdmin)
                            {
                                if (member.IsAdmin != null && member.IsAdmin.Value)
                                {
                                    if (message.CreatorId == member.PersonId)
                                        throw new PilotServerAccessDeniedException("You do not have permission to make the change");

                                    ValidateAdminPermissions(message, currentChat);
                                }
                            }

                            if (chatMember.IsAdmin)
                            {
                                // Demoting an admin who has not been removed needs admin rights.
                                // IsLastAdmin is the sender's flag, so such a change is refused
                                // whenever the sender is the chat's only admin. Admins already
                                // marked removed skip this check.
                                if (member.IsAdmin != null && member.IsAdmin == false && !chatMember.IsDeleted)
                                {
                                    ValidateAdminPermissions(message, currentChat);

                                    if (currentChat.IsLastAdmin)
                                        throw new PilotServerException("It is impossible to leave the chat without administrator");
                                }
                            }
                        }
                    }

                    // A personal chat holds at most two people. For example, two stored members
                    // plus one change for an unknown person gives 3 and is refused, while changes
                    // for existing members add nothing. Any removal is refused, whoever sends it.
                    if (currentChat.DChat.Type == ChatKind.Personal)
                    {
                        var members = await storage.GetChatMembersAsync(message.ChatId, DateTime.MinValue, false, false);
                        // Counts changes whose person has no row among the loaded members; if one
                        // new person appears twice in the batch, both entries count.
                        var newMembers = memberChanges.Changes.Where(m => members.FirstOrDefault(existingMember => existingMember.PersonId == m.PersonId) == null).ToList();
                        if (members.Count + newMembers.Count > 2) throw new PilotServerException("Impossible to add new member to personal chat");

                        var hasRemove = memberChanges.Changes.Any(member => member.IsDeleted == true);
                        if (hasRemove) throw new PilotServerException("It is impossible to leave a personal chat");
                    }

                    break;

                case MessageType.TextMessage:
                    var text = message.GetMessageData<DTextMessageData>().Text;
                    // Null text passes, because the null-conditional comparison is then false.
                    // Text whose length equals the limit is accepted.
                    if (text?.Length > ServerInputLimits.Current.MaxMessageTextLength)
                        throw new PilotServerException($"Chat message text is too long! Maximum is {ServerInputLimits.Current.MaxMessageTextLength}");
                    break;

                case MessageType.ChatRelation:
                    if (currentChat.DChat.Type == ChatKind.ObjectRelated)
                    {
                        var chatRelation = message.GetChatRelationData();
                        // Only Relation entries must point at the chat's own id; other relation
                        // types, and chats of other kinds, pass unchecked.
                        if (chatRelation.Type == ChatRelationType.Relation && chatRelation.ObjectId != currentChat.DChat.Id)
                            throw new PilotServerException("Object related chat id must be equal to object id.");
                    }

                    break;
                case MessageType.Notification:
                    break;

                case MessageType.EditTextMessage:
                    {
                        if (!message.RelatedMessageId.HasValue)
                        {
                            // clients save texts only, 
                            // to edit texts clients must send edited TEXT
                            throw new PilotServerException("EditTextMessage should have RelatedMessageId");
                        }

                        // An edit needs an original that exists, reads as text data, is not
                        // read-only and has the same creator as the edit.
                        var originalMessage = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                        if (originalMessage == null)
                            throw new PilotServerNotFoundException("Edited message not found.");

                        var originalMessageData = originalMessage.GetMessageData<DTextMessageData>() ?? throw new PilotServerException("Unable to read TextMessage data");
                        if (originalMessageData.IsReadOnly) throw new PilotServerException("TextMessage is read only.");

                        if (originalMessage.CreatorId != message.CreatorId) throw new PilotServerAccessDeniedException("Impossible to edit someones else message.");

                        break;
                    }

                case MessageType.MessageReaction:
                {
                    if (!message.RelatedMessageId.HasValue)
                        throw new PilotServerException("MessageReaction should have RelatedMessageId");

                    var targetMessage = await storage.LoadMessageAsync(message.RelatedMessageId.Value);
                    // A missing target and a target in another chat give the same error; only text
                    // and edited-text messages can carry reactions.
                    if (targetMessage == null || targetMessage.ChatId != message.ChatId)
                        throw new PilotServerException("Reacted message not found in the chat.");

                    if (targetMessage.Type is not (MessageType.TextMessage or MessageType.EditTextMessage))
                        throw new PilotServerException("Impossible to react to this message.");

                    if (message.Data == null)
                        throw new PilotServerException("Unable to read MessageReaction data");

                    var reactions = message.GetMessageData<DMessageReactionData>();

                    if (!MessageReactions.IsValidReactionData(reactions.Emojis))
                        throw new PilotServerException("Invalid reaction emoji.");

                    break;
                }
            }
        }

        /// <summary>
        /// Throws when getobj returns null for the chat id; the object itself is not inspected.
        /// </summary>
        private static async Task ValidateObjectRelatedChatAsync(INMessage message, Func<Guid, Task<DObject>> getobj)
        {
            var obj = await getobj(message.ChatId);
            if (obj == null)
                throw new PilotServerRelatedChatObjectNotFoundException("Related object does not exists.");
        }

        /// <summary>
        /// Reads the admin flag from the chat loaded for the creator, so it tests the sender; the
        /// message only takes part in the null check.
        /// </summary>
        private static void ValidateAdminPermissions(INMessage message, DPersonChat chat)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (!chat.IsAdmin)
            {
                throw new PilotServerAccessDeniedException("You do not have permission to change this chat");
            }
        }

        /// <summary>
        /// Returns silently for an empty chat id, for a member, and when getChat finds no chat, so
        /// only an existing chat read by a non-member can fail. A non-member passes only for a
        /// personal chat they created. getChat is only called when isUserInChat returns false.
        /// </summary>
        public static async Task ValidateReadAccessAsync(Guid chatId, Func<Task<bool>> isUserInChat, Func<Task<DChat>> getChat, int currentPersonId)
        {
            if (chatId == Guid.Empty)
                return;

            if (!await isUserInChat())
            {
                var chat = await getChat();
                if (chat == null)
                    return;

                if (chat.Type != ChatKind.Personal || chat.CreatorId != currentPersonId)
                    throw new PilotServerAccessDeniedException("Access denied: you are not a chat member.");
            }
        }
    }
}
