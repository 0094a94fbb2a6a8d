/*
 * Allows the state change only when CheckAllSignaturesAsync returns false for the object's
 * executor positions. That includes objects with no matching related files, since the check
 * returns false then. On client triggers, the initiating person's main position must also be among
 * the executor positions.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetStateAttributeValueIfNotSigned : SetStateAttributeValueSignCondition
    {
        protected override async Task<bool> ShouldMakeTransitionAsync(INObject obj, INObject sourceObject, IModifierBackend backend, INPerson initiatingPerson, TriggerType triggerType)
        {
            var executorPositions = GetExecutorPositions(obj).ToList();

            // если транзишн происходит по клику, то требуется чтобы инициатор был в списке согласантов
            if (triggerType.HasFlag(TriggerType.Client))
            {
                if (!executorPositions.Contains(initiatingPerson.MainPosition()))
                    return false;
            }

            // Negates the shared check, so one unsigned related file is enough to allow the move.
            return !(await CheckAllSignaturesAsync(obj, sourceObject, backend, executorPositions));
        }
    }
}
