/*
 * Decides whether a task still waits for a signature from its executor. It reads the task's
 * attachment relations and takes an XPS-like file from the attachment's current file snapshot. It
 * then looks for an unsigned signature request that matches the executor's org unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    public static class TaskExtension
    {
        public static bool IsSignNeeded(this INObject task, IChangesDetectorContext context)
        {
            var attachmentIds = task.Relations.Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId).ToList();
            // No attachments, no XPS-like file or no executor position each mean that no signature
            // is needed.
            if (attachmentIds.Count == 0)
                return false;

            foreach (var id in attachmentIds)
            {
                var file = context.GetObject(id)
                    .ActualFileSnapshot.Files
                    .FirstOrDefault(x => FileExtensionHelper.IsXpsAlike(x.Name));
                if (file == null)
                    return false;

                var executorPositionId = (int?)task.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].IntValue;
                if (!executorPositionId.HasValue)
                    return false;

                return file.Signatures.Any(signature =>
                {
                    // A request that already carries a Sign is fulfilled and does not count.
                    if (signature.Sign != null)
                        return false;

                    if (!context.OrgUnitProvider.GetOrgUnits().ContainsKey(executorPositionId.Value))
                        return false;

                    var executorUnit = context.OrgUnitProvider.GetOrgUnits()[executorPositionId.Value];
                    // For a department executor, the request counts when FindPathRecursive finds a
                    // path from the department to the request's position; otherwise the two
                    // position ids must be equal.
                    if (executorUnit.Kind == OrgUnitKind.Department)
                    {
                        var result = OrgUnitProvider.FindPathRecursive(executorUnit, signature.PositionId, context.OrgUnitProvider.GetOrgUnits(), new List<int>());
                        if (result)
                            return true;
                    }
                    else
                    {
                        return signature.PositionId == executorPositionId.Value;
                    }

                    return false;
                });
            }

            return false;
        }
    }
}
