/*
 * Kinds of chat message: text, chat creation, membership, read marks, answers, chat changes and
 * relations.
 */
namespace Welletec.Pilot.Core
{
    public enum MessageType
    {
        TextMessage = 0,
        ChatCreation = 1,
        ChatMembers = 2,
        MessageRead = 3,
        MessageAnswer = 4,
        ChatChanged = 5,
        ChatRelation = 6,
    }
}
