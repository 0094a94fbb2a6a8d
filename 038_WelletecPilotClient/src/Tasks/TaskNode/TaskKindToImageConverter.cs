/*
 * Maps a task kind to its theme icon, both for bindings and for direct callers through the static
 * overload. The binding path rejects anything that is not a TaskKind, including null, with
 * NotSupportedException. The static map covers Task, Agreement and Acquaintance and throws
 * ArgumentOutOfRangeException for any other value.
 */
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;


namespace Welletec.Pilot.Client.Tasks.TaskNode
{
    internal class TaskKindToImageConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TaskKind))
                throw new NotSupportedException();

            var kind = (TaskKind)value;
            return Convert(kind);
        }

        public static System.Windows.Media.ImageSource Convert(TaskKind kind)
        {
            switch (kind)
            {
                case TaskKind.Task:
                    return Icons.Instance.TasksIcon;
                case TaskKind.Agreement:
                    return Icons.Instance.AgreementTaskIcon;
                case TaskKind.Acquaintance:
                    return Icons.Instance.ReviewTaskIcon;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
