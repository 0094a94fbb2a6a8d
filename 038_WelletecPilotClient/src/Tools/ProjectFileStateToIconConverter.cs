/*
 * Picks the overlay icon for a project file state, both as a binding converter and as a static
 * helper.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Tools
{
    class ProjectFileStateToIconConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetOverlayIcon((ProjectFileState) value);
        }

        public static ImageSource GetOverlayIcon(ProjectFileState state)
        {
            // Locked is tested as a flag before the switch, so a state such as Locked combined
            // with Edited gets the locked icon.
            if (state.HasFlag(ProjectFileState.Locked))
            {
                return Icons.Instance.ProjectItemStateLocked;
            }

            // The switch matches whole values only; any value not equal to one of the six listed
            // states, such as two non-Locked flags combined, returns null.
            switch (state)
            {
                case ProjectFileState.Complete:
                    return Icons.Instance.ProjectItemStateComplete;
                case ProjectFileState.Edited:
                    return Icons.Instance.ProjectItemStateEdited;
                case ProjectFileState.Outdated:
                    return Icons.Instance.ProjectItemStateOutdated;
                case ProjectFileState.NotSent:
                    return Icons.Instance.ProjectItemStateNotSent;
                case ProjectFileState.Aborted:
                    return Icons.Instance.ProjectItemStateAborted;
                case ProjectFileState.Conflicted:
                    return Icons.Instance.ProjectItemStateConflicted;
                default:
                    return null;
            }
        }
    }
}
