using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    /// <summary>
    /// Конвертер свойства GroupItem.IsExpanded
    /// Это свойство предназначено для управления развернутостью группы внутри частей ListView (шапке группы). 
    /// При этом, если группа находится внутри другой группы, при записи этого свойства, состояния развернутости
    /// всех групп, что находятся выше по иерархии, также устанавливаются в true!
    /// Данный конвертер позволяет получать значение из коллекции там, где записан целый путь развернутостей групп.
    /// </summary>
    public class TaskGroupingExpandedStateConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Returns itself so the converter can be used directly as a markup extension in XAML.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Expects values[0] to be the state manager and values[1] to be the GroupItem. Reading
        /// values[1] throws if fewer than two values are bound.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is ITaskGroupingsExpandedStateManager stateManager
                && values[1] is GroupItem groupItem
                && groupItem.FindChildrenByType<Expander>().FirstOrDefault() is Expander slaveExpander)
            {
                var groupPath = slaveExpander.CalculateGroupPath();

                return stateManager.GetGroupExpandedState(groupPath);
            }

            // Groups that cannot be resolved yet stay expanded.
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
