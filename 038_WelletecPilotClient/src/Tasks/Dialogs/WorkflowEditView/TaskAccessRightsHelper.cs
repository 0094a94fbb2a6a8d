/*
 * Raises the access an organisation position has on task attachments. ImproveAccessRights checks
 * each attachment's current access for the position and edits only those that lack the requested
 * flag. ImproveAgreementAccessRights recurses: an organisation unit that is not a position is
 * replaced by the units returned by TaskHelper.GetBosses. Agreement access is granted to
 * positions, and also to ids missing from the unit map.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView
{
    class TaskAccessRightsHelper
    {
        public static void ImproveAccessRights(
            IProjectionsRepository repository,
            IEnumerable<IObject> attachments,
            int position,
            AccessLevel accessLevel)
        {
            var security = repository.GetObjectSecurity();
            var organizationUnits =
                repository.GetOrganisationUnits().ToDictionary(x => x.Key, x => x.Value);

            foreach (var attachment in attachments)
            {
                // The organisation unit map is passed in so the access for the position can be
                // computed from its units.
                var attachmentAccess = security.GetAccessByPosition(attachment.Source, position, organizationUnits);

                // Attachments that already have every bit of the requested level are skipped, so
                // repeated calls make no further edits.
                if (attachmentAccess.HasFlag(accessLevel)) continue;

                // Each attachment gets its own modifier and Apply, so the changes are committed
                // one attachment at a time rather than as one batch.
                var modifier = repository.NewModifier();
                modifier.EditObject(attachment.Source)
                    .ImproveAccessRights(position, accessLevel);
                modifier.Apply();
            }
        }

        public static void ImproveAgreementAccessRights(
            IProjectionsRepository repository,
            IEnumerable<IObject> attachments,
            int position)
        {
            var organizationUnits = repository.GetOrganisationUnits().ToDictionary(x => x.Key, x => x.Value);
            // An id missing from the map falls through and is treated as a plain position.
            if (organizationUnits.TryGetValue(position, out var nOrganisationUnit) && nOrganisationUnit.Kind != OrgUnitKind.Position)
            {
                foreach (var subPosition in TaskHelper.GetBosses(nOrganisationUnit, organizationUnits))
                {
                    // Recursion continues for each returned unit that is itself not a position.
                    ImproveAgreementAccessRights(repository, attachments, subPosition.Id);
                }
                return;
            }

            ImproveAccessRights(repository, attachments, position, AccessLevel.Agreement);
        }
    }
}
