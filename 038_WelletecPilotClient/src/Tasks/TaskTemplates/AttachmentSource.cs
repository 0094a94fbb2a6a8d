/*
 * Where a task template attachment comes from: an object or the storage.
 */
namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public enum AttachmentSource
    {
        Object,     // Объект
        PilotStorage    // Pilot-Storage
    }
}
