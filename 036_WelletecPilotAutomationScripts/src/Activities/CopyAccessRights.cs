using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using INChange = Welletec.Pilot.DataClasses.INChange;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    /// <summary>
    /// An automation activity is to copy access records from a parent to a child, if the child has a smaller sub set, with filter if necessary.
    /// </summary>
    /// <example>
    /// If the parent has 'Release=>Rw' and 'SimpleUsers=>Read', and the child has 'Release=>Read', then a record about 'SimpleUsers=>Read' is added to the child. 
    /// </example>
    public class CopyAccessRights : AutomationActivity
    {
        private bool? _inheritable;
        private AccessLevel? _accessLevel;

        /// <summary>
        /// Access level filter
        /// </summary>
        public AccessLevel AccessLevel => _accessLevel ??= this.GetValue<AccessLevel>(AutomationParams.AccessLevelFilter);

        /// <summary>
        /// Inheritable filter
        /// </summary>
        public bool InheritableFilter => _inheritable ??= this.GetValue<bool>(AutomationParams.InheritableFilter);

        /// <summary>
        /// Asynchronously executes the automation activity to copy access records from context objects.
        /// </summary>
        /// <param name="modifier">The modifier base used to apply changes on an instance of the IModifer interface.</param>
        /// <param name="backend">The modifier backend used for data operations.</param>
        /// <param name="context">The automation event context.</param>
        /// <param name="automationServiceProvider">Service provider for automation services.</param>
        /// <param name="triggerType">The type of trigger that initiated the automation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();

            if (!objectsToExecute.Any()) return;

            var security = backend.GetObjectSecurity();

            foreach (var nObject in objectsToExecute)
            {
                // Each target's own parent supplies the records, so targets with different parents
                // get different rights.
                var parent = await backend.GetObjectAsync(nObject.ParentId);
                // For secret objects the inheritable-aware records are fetched; otherwise the
                // parent's own access list is used directly.
                var records = nObject.SecretInfo.IsSecret ? await security.GetAccessRecordsWithInheritableAsync(parent, new Dictionary<Guid, INChange>(),false) : parent.Access;

                var existedRecords = new List<AccessRecord>();

                // Splits the filter into single-bit levels so each right is checked and granted
                // separately.
                var needed = GetUniqueFlags(AccessLevel).ToList();
                foreach (AccessLevel neededAccess in needed)
                {
                    foreach (var accessRecord in records.Where(x => x.Access.AccessLevel.HasFlag(neededAccess)))
                    {
                        // A record matching several needed flags is collected only once.
                        if (!existedRecords.Contains(accessRecord)) existedRecords.Add(accessRecord);
                    }
                }

                // Target rights include inherited ones, so rights already arriving through
                // inheritance are not granted again.
                var access = await security.GetAccessRecordsWithInheritableAsync(nObject, new Dictionary<Guid, INChange>(),false);
                foreach (var existed in existedRecords)
                {
                    foreach (AccessLevel neededAccess in needed)
                    {
                        if (!existed.Access.AccessLevel.HasFlag(neededAccess)) continue;

                        // A right counts as present when the same org unit has that flag; with the
                        // inheritable filter on, the existing record must also be inheritable.
                        if (access.Any(r =>
                                r.OrgUnitId == existed.OrgUnitId &&
                                (!InheritableFilter || r.Access.IsInheritable == InheritableFilter) &&
                                r.Access.AccessLevel.HasFlag(neededAccess)))
                        {
                            continue;
                        }

                        // Grants one missing flag per call, e.g. a parent record of Read|Write
                        // where the child has only Read grants just Write.
                        await AccessRightsHelper.ImproveAccessRightsAsync(modifier, backend, new[] { nObject.Id }, existed.OrgUnitId,
                            neededAccess, InheritableFilter);
                    }
                }
            }
        }

        /// <summary>
        /// The function filters out enum flags and taking only one of each flag. The rest is being filtered out
        /// </summary>
        public static IEnumerable<AccessLevel> GetUniqueFlags(AccessLevel flags)
        {
            // Rising power of two, compared against each enum value in turn; combined members such
            // as 3 never equal a single bit and are dropped.
            ulong singleBit = 1;
            // Relies on Enum.GetValues returning values in ascending unsigned order so the flag
            // only ever moves up.
            foreach (var value in Enum.GetValues(flags.GetType()).Cast<Enum>())
            {
                ulong bits = Convert.ToUInt64(value);
                while (singleBit < bits)
                {
                    singleBit <<= 1;
                }

                if (singleBit == bits && flags.HasFlag(value))
                {
                    yield return (AccessLevel)value;
                }
            }
        }
    }
}
