/*
 * Handles an automation event for an identity, given a change-providing backend and changes not
 * yet applied, and also listens for metadata changes.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.DataModifier;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Automation
{
    public interface IAutomationEventHandler : IMetadataChangedListener
    {
        Task<AutomationResult> HandleAsync(Guid identity, AutomationEventArgs args, IChangesProvidingBackend backend, IProvideChanges notAppliedChanges);
    }
}
