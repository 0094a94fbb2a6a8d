/*
 * Internal callback with a single parameterless initialization notification.
 */
namespace Welletec.Pilot.Client.Extensions
{
    internal interface IExtensionInitListener
    {
        void OnInitialized();
    }
}
