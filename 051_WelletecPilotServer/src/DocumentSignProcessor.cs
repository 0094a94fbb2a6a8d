/*
 * Completes agreement tasks targeted by a changed object once its XPS-alike file gains signatures.
 * Old and new snapshots are compared, and each Target relation of the new version is resolved
 * through the context and handed to one shared switcher.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    class DocumentSignProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            // Newly created objects have no prior version to compare, so they are skipped.
            if (change.Old == null)
                return;

            var newFile = change.New.ActualFileSnapshot.Files.FirstOrDefault(x => FileExtensionHelper.IsXpsAlike(x.Name));
            if (newFile == null)
                return;

            var needComplete = false;

            var oldFile = change.Old.ActualFileSnapshot.Files.FirstOrDefault(x => FileExtensionHelper.IsXpsAlike(x.Name));
            if (oldFile == null)
                needComplete = true;
            else
            {
                // Only entries with a Sign are counted, so two old and three new trigger
                // completion while equal counts do not.
                var oldSignatureCount = oldFile.Signatures.Count(x => x.Sign != null);
                var newSignatureCount = newFile.Signatures.Count(x => x.Sign != null);

                if (newSignatureCount > oldSignatureCount)
                    needComplete = true;
            }

            if (!needComplete)
                return;

            var taskIdsInNewVersion =
                change.New.Relations.Where(x => x.Type == RelationType.Target).Select(x => x.TargetId).ToArray();

            if (taskIdsInNewVersion.Count() == 0)
                return;

            var switcher = new TaskAutoCompleteSwitcher(context);

            foreach (var taskId in taskIdsInNewVersion)
            {
                var task = context.GetObject(taskId);

                // Targets that are not agreements are left untouched.
                if (!task.IsAgreement())
                    continue;

                switcher.CompleteTask(task);
            }

        }
    }
}
