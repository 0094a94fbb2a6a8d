/*
 * Lists the chat kinds a report can tell apart: personal, group, object-related and temporary.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    public enum RChatKind { Personal, Group, ObjectRelated, Temp }
}
