/*
 * Turns a workflow task State into the text shown for it, using localized resource strings for
 * every listed state except Unassigned.
 */
using System;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    public static class TaskStateToRepresentationStringConverter
    {
        public static string ToRepresentationString(this State state)
        {
            switch (state)
            {
                case State.Unassigned:
                    // Unassigned shows a plain dash rather than a localized word, so it reads the
                    // same in every language.
                    return "-";
                case State.Assigned:
                    return LocalizationResources.TaskStateAssigned;
                case State.InProgress:
                    return LocalizationResources.TaskStateInProgress;
                case State.Revoked:
                    return LocalizationResources.TaskStateRevoked;
                case State.OnValidation:
                    return LocalizationResources.TaskStateOnValidation;
                case State.Completed:
                    return LocalizationResources.TaskStateCompleted;
                default:
                    // Any value outside these six cases, including an integer cast to State,
                    // throws instead of returning text.
                    throw new NotSupportedException("Such state is not supported");
            }
        }
    }
}
