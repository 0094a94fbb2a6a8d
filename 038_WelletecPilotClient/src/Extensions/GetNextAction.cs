/*
 * Delegate that maps the previous install action, pipeline context and specification to the next
 * action.
 */
namespace Welletec.Pilot.Client.Extensions
{
    internal delegate IExtensionInstallAction GetNextAction(IExtensionInstallAction previousAction, IPipelineContext context, ExtensionSpecification spec);
}
