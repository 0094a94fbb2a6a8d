/*
 * Supports attaching documents to workflow tasks. It looks through documents' task relations for
 * an active agreement, loads attachment objects by id, and checks whether documents can be
 * attached. Both async methods build a high-priority AsyncObjectLoader over the repository and
 * connection listener. The attachability check runs synchronously on objects that are already
 * loaded and returns a flag plus a localized message.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    static class AttachDocumentHelper
    {
        /// <summary>
        /// Является ли задача согласованием и привязан ли к ней один из переданных документов
        /// </summary>
        public static async System.Threading.Tasks.Task<IsDocumentLinkedToAgreementResult> IsLinkedToAgreementTask(IList<IObject> objects, IProjectionsRepository repository, IConnectionListener connectionListener)
        {
            // пары объект — связь типа Target
            var availableObjectRelations = objects.SelectMany(obj => obj.Relations.Where(r => r.Type == RelationType.Task).Select(r => new Tuple<IObject, DRelation>(obj, r))).ToList();

            // Targets load one at a time in relation order. The first target that is an agreement
            // not Completed, Removed or Draft wins, and later relations are never loaded. With no
            // Task relations the loop is skipped and NotLinked is returned.
            var loader = new AsyncObjectLoader(new ObjectsLoader(repository, connectionListener, null, OperationPriority.High));
            
            foreach (var taskRelation in availableObjectRelations)
            {
                var taskObject = await loader.LoadAsync(taskRelation.Item2.TargetId);
                // A target that fails to load or is not a task is skipped; it does not end the
                // search.
                if (taskObject == null || taskObject.IsTask() == false)
                    continue;

                var task = taskObject.ToTask();

                // согласование, которое ещё не завершено и не удалено
                if (task.Kind == TaskKind.Agreement &&
                    task.State != State.Completed &&
                    task.State != State.Removed &&
                    task.State != State.Draft)
                    return IsDocumentLinkedToAgreementResult.IsLinked(taskRelation.Item1, task); 
            }

            return IsDocumentLinkedToAgreementResult.NotLinked();
        }

        public static async System.Threading.Tasks.Task<List<IObject>> LoadTaskAttachments(List<Guid> attachments, IProjectionsRepository repository, IConnectionListener connectionListener)
        {
            var loader = new AsyncObjectLoader(new ObjectsLoader(repository, connectionListener, null, OperationPriority.High));
            // An empty id list returns a new empty list without calling the loader; otherwise the
            // loaded objects are materialized into a list.
            return attachments.Any() ? (await loader.LoadAsync(attachments)).ToList() : new List<IObject>();
        }

        /// <summary>
        /// Built only through IsLinked or NotLinked, because the constructor is private. NotLinked
        /// leaves Document and Task null, so callers check IsAnyLinked first.
        /// </summary>
        public class IsDocumentLinkedToAgreementResult
        {
            public bool IsAnyLinked { get; }
            public IObject Document { get; }
            public ITask Task { get; }

            IsDocumentLinkedToAgreementResult(bool isLinked, IObject document, ITask task)
            {
                IsAnyLinked = isLinked;
                Document = document;
                Task = task;
            }

            public static IsDocumentLinkedToAgreementResult IsLinked(IObject document, ITask task)
            {
                return new IsDocumentLinkedToAgreementResult(true, document, task);
            }

            public static IsDocumentLinkedToAgreementResult NotLinked()
            {
                return new IsDocumentLinkedToAgreementResult(false, null, null);
            }
        }

        /// <summary>
        /// Доступен ли список объектов для прикрепления к задачам и есть ли у них файл, чей тип поддерживается к превью
        /// </summary>
        public static Tuple<bool, string> CanAttachDocuments(IEnumerable<IObject> objects, IProjectionsRepository repository, AccessLevel neededAccess = AccessLevel.View)
        {
            // Each flag becomes true once any object fails its condition and is never reset. When
            // both are set the loop stops early, because the outcome can no longer change.
            var inaccessibleToAttach = false;
            var nonXpsObjects = false;

            foreach (var @object in objects)
            {
                INFile mainFile = @object.ActualFileSnapshot.Files.FirstOrDefault(f => FileExtensionHelper.IsXpsAlike(f.Name));

                if (mainFile == null)
                {
                    nonXpsObjects = true;
                }

                // HasFlag needs every bit of neededAccess to be present in the computed access,
                // not just one of them.
                AccessLevel access = @object.CalcAccess(repository);
                if (!access.HasFlag(neededAccess))
                {
                    inaccessibleToAttach = true;
                }

                if (inaccessibleToAttach && nonXpsObjects)
                {
                    break;
                }
            }

            // Also reached for an empty sequence, which counts as attachable with no message.
            if (!inaccessibleToAttach && !nonXpsObjects)
            {
                return new Tuple<bool, string>(true, null);
            }

            var result = new StringBuilder();
            // When both checks fail, each message line gets a trailing semicolon, so two failures
            // give two lines each ending in ';'. A single failure gives one line with no
            // semicolon.
            var nonmatchingSencondCondition = inaccessibleToAttach && nonXpsObjects;

            if (nonXpsObjects)
            {
                result.AppendLine(Properties.Resources.NoFilesInChosenElement + (nonmatchingSencondCondition ? ";" : string.Empty));
            }

            if (inaccessibleToAttach)
            {
                result.AppendLine(Properties.Resources.NoAccessRightsInChosenElement + (nonmatchingSencondCondition ? ";" : string.Empty));
            }

            // Trim drops the final line break added by AppendLine, so the message ends with the
            // last resource text.
            return new Tuple<bool, string>(false, result.ToString().Trim());
        }
    }
}
