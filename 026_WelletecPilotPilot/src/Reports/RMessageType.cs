/*
 * Lists the message types a report chat message can have, from text and edits to chat membership,
 * read and relation events.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    public enum RMessageType { TextMessage, ChatCreation, ChatMembers, MessageRead, MessageAnswer, ChatChanged, ChatRelation, MessageDropUnreadCounter, EditTextMessage }
}
