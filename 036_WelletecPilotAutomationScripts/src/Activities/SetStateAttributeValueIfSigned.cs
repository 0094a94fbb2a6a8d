/*
 * Allows the state change only when CheckAllSignaturesAsync returns true, meaning every related
 * file with a displayed file carries an executor's signature. On client triggers, any of the
 * initiating person's positions may match an executor position, not only the main one.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetStateAttributeValueIfSigned : SetStateAttributeValueSignCondition
    {
        protected override async Task<bool> ShouldMakeTransitionAsync(INObject obj, INObject sourceObject, IModifierBackend backend, INPerson initiatingPerson, TriggerType triggerType)
        {
            var executorPositions = GetExecutorPositions(obj).ToList();

            // если транзишн происходит по клику, то требуется чтобы инициатор был в списке согласантов
            if (triggerType.HasFlag(TriggerType.Client))
            {
                // An initiator with no executor position is refused, even if the files are already
                // signed.
                if (!executorPositions.Intersect(initiatingPerson.Positions).Any())
                    return false;
            }

            return (await CheckAllSignaturesAsync(obj, sourceObject, backend, executorPositions));
        }
    }
}
