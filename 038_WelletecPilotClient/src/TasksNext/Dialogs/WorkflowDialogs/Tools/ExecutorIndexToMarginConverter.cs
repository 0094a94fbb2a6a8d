/*
 * Multi-value converter that yields true when the second bound index is exactly two greater than
 * the first, and false otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Tools
{
    /// <summary>
    /// Конвертер заполнения/очищения серой заливки фона в зависимости от реального положения строки в stackPanel
    /// </summary>
    internal class ExecutorIndexToMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not ints become null through as, and any null gives false. For
            // example, 4 and 6 give true, while 4 and 5, or 6 and 4, give false.
            var orgUnitItemIndex = values[0] as int?;
            var currentOrgUnitItemIndex = values[1] as int?;

            return (orgUnitItemIndex.HasValue && currentOrgUnitItemIndex.HasValue && currentOrgUnitItemIndex-orgUnitItemIndex == 2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
