/*
 * Enumerates the single auto-fill trigger and the two value sources, Self and Parent.
 */
namespace Welletec.Pilot.DataClasses.Configuration.ElementBook
{
    public enum AutoFillTriggerType
    {
        AttachmentChanged
    }

    public enum AutoFillValueSource
    {
        Self,
        Parent
    }
}
