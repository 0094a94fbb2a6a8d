/*
 * Lists two attachment sources, with Object as 0 and PilotStorage as 1.
 */
namespace Welletec.Pilot.Server.UpdateScripts.OldTypes;

public enum AttachmentSource
{
    Object,
    PilotStorage,
}
