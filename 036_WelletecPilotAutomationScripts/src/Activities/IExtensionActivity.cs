/*
 * Describes a named extension step that runs asynchronously against a modifier and backend, given
 * its activity context, the triggering automation event and a service provider.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public interface IExtensionActivity
    {
        string Name { get; }

        Task RunAsync(IModifierBase modifier, IModifierBackend backend, IExtensionActivityContext extensionActivityContext, IAutomationEventContext automationEventContext, IAutomationServiceProvider automationServiceProvider);
    }
}
