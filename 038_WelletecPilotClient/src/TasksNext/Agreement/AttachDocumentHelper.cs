/*
 * Checks whether a set of task objects can be attached as documents, returning a pass flag plus a
 * user-facing reason when they can't. Also defines a small result type saying whether a document
 * is linked to an agreement task.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Text;

namespace Welletec.Pilot.Client.TasksNext.Agreement
{
    internal static class AttachDocumentHelper
    {
        /// <summary>
        /// Scans each object for a displayed file and for the requested access flag. Returns (true,
        /// null) when every object passes, including when the sequence is empty; otherwise returns
        /// (false, message).
        /// </summary>
        public static Tuple<bool, string> CanAttachDocuments(IEnumerable<IObject> objects, IProjectionsRepository repository, AccessLevel neededAccess = AccessLevel.View)
        {
            var noFiles = false;
            var noAccess = false;

            foreach (var nextTaskObject in objects)
            {
                if (nextTaskObject.ActualFileSnapshot.Files.GetDisplayedFile() == null)
                {
                    noFiles = true;
                }

                var accessLevel = nextTaskObject.CalcAccess(repository);
                if (!accessLevel.HasFlag(neededAccess))
                {
                    noAccess = true;
                }

                // Once both problems are found nothing more can change the outcome, so the scan
                // stops early.
                if (noAccess && noFiles)
                {
                    break;
                }
            }

            if (!noAccess && !noFiles)
            {
                return Tuple.Create(true, (string)null);
            }

            var sb = new StringBuilder();
            // When both problems occur, each message line ends with a semicolon, giving two lines
            // such as "<no files>;" and "<no access>;". The final Trim drops the trailing line
            // break that AppendLine leaves.
            bool both = noFiles && noAccess;
            if (noFiles)
            {
                sb.AppendLine(Resources.NoFilesInChosenElement + (both ? ";" : string.Empty));
            }

            if (noAccess)
            {
                sb.AppendLine(Resources.NoAccessRightsInChosenElement + (both ? ";" : string.Empty));
            }

            return Tuple.Create(false, sb.ToString().Trim());
        }

        /// <summary>
        /// The private constructor and the two factories keep the flag consistent with its payload:
        /// IsLinked carries the document and task, while NotLinked leaves both null.
        /// </summary>
        public class IsDocumentLinkedToAgreementResult
        {
            public bool IsAnyLinked { get; }
            public IObject Document { get; }
            public ITask Task { get; }
            private IsDocumentLinkedToAgreementResult(bool isLinked, IObject document, ITask task)
            {
                IsAnyLinked = isLinked;
                Document = document;
                Task = task;
            }

            public static IsDocumentLinkedToAgreementResult IsLinked(IObject document, ITask task)
                => new IsDocumentLinkedToAgreementResult(true, document, task);

            public static IsDocumentLinkedToAgreementResult NotLinked()
                => new IsDocumentLinkedToAgreementResult(false, null, null);
        }
    }
}
