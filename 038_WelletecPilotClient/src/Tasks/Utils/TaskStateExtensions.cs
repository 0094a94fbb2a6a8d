/*
 * Turns a task state into display forms: a short localized label, an icon and a tooltip
 * description. All three handle the same six states. None shows as a dash or as no icon, and any
 * other value throws NotSupportedException.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.Theme;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    public static class TaskStateExtensions
    {
        /// <summary>
        /// Returns the localized label, or a dash for None.
        /// </summary>
        public static string ToRepresentationString(this State state)
        {
            switch (state)
            {
                case State.None:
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
                // Values outside the listed cases, for example a number cast to State, throw
                // rather than show an empty label.
                default:
                    throw new NotSupportedException("Such state is not supported");
            }
        }

        /// <summary>
        /// Icons come from the shared Icons.Instance, and callers must accept null for None.
        /// </summary>
        public static ImageSource ToImage(this State state)
        {
            switch (state)
            {
                case State.Assigned:
                    return Icons.Instance.AssignedIcon;
                case State.Completed:
                    return Icons.Instance.CompletedIcon;
                case State.InProgress:
                    return Icons.Instance.InProgressIcon;
                case State.OnValidation:
                    return Icons.Instance.OnValidationIcon;
                case State.Revoked:
                    return Icons.Instance.RevokedIcon;
                // None has no icon, so null is returned rather than an exception.
                case State.None:
                    return null;
                default:
                    // Unlike the two string methods, this throw carries no message.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Covers the same states as ToRepresentationString, but each label is inserted into the
        /// TaskStateToolTipDescriptionFormat resource; None stays a bare dash.
        /// </summary>
        public static string ToDescriptionString(this State state)
        {
            switch (state)
            {
                case State.None:
                    return "-";
                case State.Assigned:
                    // string.Format puts the label at the {0} placeholder of the format resource;
                    // any placeholder with a higher index would throw FormatException.
                    return string.Format(LocalizationResources.TaskStateToolTipDescriptionFormat, LocalizationResources.TaskStateAssigned);
                case State.InProgress:
                    return string.Format(LocalizationResources.TaskStateToolTipDescriptionFormat, LocalizationResources.TaskStateInProgress);
                case State.Revoked:
                    return string.Format(LocalizationResources.TaskStateToolTipDescriptionFormat, LocalizationResources.TaskStateRevoked);
                case State.OnValidation:
                    return string.Format(LocalizationResources.TaskStateToolTipDescriptionFormat, LocalizationResources.TaskStateOnValidation);
                case State.Completed:
                    return string.Format(LocalizationResources.TaskStateToolTipDescriptionFormat, LocalizationResources.TaskStateCompleted);
                default:
                    throw new NotSupportedException("Such state is not supported");
            }
        }
    }
}
