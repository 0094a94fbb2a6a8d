/*
 * Internal callback with no arguments for a generated message.
 */
namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    internal interface IMessageGeneratedInteraction
    {
        void OnMessageGenerated();
    }
}
