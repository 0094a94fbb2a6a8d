/*
 * Turns a stage view model into its stage kind through GetStageKind.
 */
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.TaskNode
{
    [Obsolete]
    class StageToTaskKindConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, including null, throws NotSupportedException.
            if (!(value is Dialogs.WorkflowEditView.StageViewModels.StageViewModel))
                throw new NotSupportedException();

            return Dialogs.WorkflowEditView.StageViewModels.StageViewModelExtensions.GetStageKind(value);
        }
    }
}
