/*
 * Checks whether a chat member's person is already in a member list, matching by PersonId; a null
 * member is never counted as present.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    internal static class DChatMemberExtensions
    {
        public static bool IsEntersInto(this DChatMember member, System.Collections.Generic.List<INChatMember> members)
        {
            // The cast selects the interface overload; without it this call would resolve to
            // itself.
            return ((INChatMember)member).IsEntersInto(members);
        }

        public static bool IsEntersInto(this INChatMember member, System.Collections.Generic.List<INChatMember> members)
        {
            return member != null && members.Exists(m => m.PersonId == member.PersonId);
        }
    }
}
