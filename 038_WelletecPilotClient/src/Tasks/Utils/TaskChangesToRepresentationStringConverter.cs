/*
 * Builds a one-line summary of what changed between two versions of a task. GetVersionChanges
 * checks state, executor role, attachments, relation versions, title, description, auditors, tags,
 * executor and deadline. After the TaskChanged caption it appends one comma-ended fragment per
 * change, and two private helpers handle relation versions and auditor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.Tasks.Utils;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    public static class TaskChangesToRepresentationStringConverter
    {
        public static string GetVersionChanges(ITask prev, ITask next)
        {
            // When the previous version is in TaskNone, the result is an empty string and no
            // summary is made.
            if (prev.State == State.TaskNone)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            sb.Append(Resources.TaskChanged);
            if (prev.State != next.State)
                sb.AppendFormat(" {0} \"{1}\",", Resources.TaskChangedState, prev.State.ToRepresentationString());
            // A role change gets one of two captions, depending on whether the state changed at
            // the same time.
            if (prev.ExecutorRole != next.ExecutorRole && prev.State == next.State)
                sb.AppendFormat(" {0} \"{1}\",", Resources.TaskExecutorRoleChange, prev.ExecutorRole);
            if (prev.ExecutorRole != next.ExecutorRole && prev.State != next.State)
                sb.AppendFormat(" {0} \"{1}\",", Resources.TaskExecutorRoleCaption, prev.ExecutorRole);
            // Executor and initiator attachment changes share one caption, so it can appear twice.
            if (!prev.ExecutorAttachments.IsSequenceEqualsTo(next.ExecutorAttachments))
                sb.AppendFormat(" {0},", Resources.TaskChangedAttachments);
            if (WasTaskActualized(prev, next))
                sb.AppendFormat(" {0},", Resources.TaskChangedAttachmentsActualized);
            if (!prev.InitiatorAttachments.IsSequenceEqualsTo(next.InitiatorAttachments))
                sb.AppendFormat(" {0},", Resources.TaskChangedAttachments);
            if (prev.Title != next.Title)
                sb.AppendFormat(" {0},", Resources.TaskChangedTitle);
            if (prev.Description != next.Description)
                sb.AppendFormat(" {0},", Resources.TaskChangedDescription);
            if (!IsSequenceEqualsTo(prev.Auditors, next.Auditors))
                sb.AppendFormat(" {0},", Resources.TaskChangedAuditors);
            // Tags are compared in order, unlike auditors, so reordering tags counts as a change.
            if (!prev.Tags.SequenceEqual(next.Tags))
                sb.AppendFormat(" {0},", Resources.TaskChangedTags);
            var prevExecutor = prev.ExecutorPosition;
            var nextExecutor = next.ExecutorPosition;
            // Either side becoming null, or both being set with different Ids, counts as a change
            // of executor.
            if ((prevExecutor == null && nextExecutor != null) || prevExecutor != null && nextExecutor == null || nextExecutor != null && prevExecutor.Id != nextExecutor.Id)
            {
                sb.AppendFormat(" {0},", Resources.TaskChangedExecutor);
            }
            if (prev.DeadlineDate != next.DeadlineDate)
            {
                sb.AppendFormat(" {0},", Resources.TaskChangedDeadline);
            }

            // Only the final comma is dropped. With no changes, the result is the TaskChanged
            // caption alone.
            if (sb[sb.Length - 1] == ',')
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        private static bool WasTaskActualized(ITask prev, ITask next)
        {
            foreach (var nextRelation in next.Source.Relations)
            {
                // A relation absent from prev comes back as default(DRelation) and is skipped.
                var prevRelation = prev.Source.Relations.FirstOrDefault(r => r.TargetId == nextRelation.TargetId);
                // считается, что таск был "актуализирован", если был изменён id версии файла
                if (!prevRelation.Equals(default(DRelation)) && nextRelation.VersionId != prevRelation.VersionId)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSequenceEqualsTo(this IEnumerable<INOrganisationUnit> first, IEnumerable<INOrganisationUnit> second)
        {
            var firstList = first.ToList();
            var secondList = second.ToList();
            if (firstList.Count != secondList.Count)
            {
                return false;
            }
            // Sorting both lists by Id makes the comparison ignore order. Lists of different
            // length are rejected before any sorting.
            return firstList.OrderBy(s => s.Id).SequenceEqual(secondList.OrderBy(x => x.Id));
        }
    }
}
