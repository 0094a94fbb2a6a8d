/*
 * Provides an attached property that marks grid columns and rows with a default size share. An
 * extension turns those marks into a GridInfoS of pixel lengths computed from the grid's current
 * actual size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public static class GridInfoEx
    {
        /// <summary>
        /// Доля частей пространства грида, который по умолчанию может занимать столбец и строка в зависимости от размеров окна
        /// </summary>
        public static readonly DependencyProperty DefaultSizePartProperty = DependencyProperty.RegisterAttached(
            "DefaultSizePart",
            typeof(double),
            typeof(GridInfoS),
            new PropertyMetadata(0.0));

        /// <summary>
        /// These are the attached-property accessors that let XAML set DefaultSizePart on column
        /// and row definitions.
        /// </summary>
        public static void SetDefaultSizePart(DependencyObject element, double value)
        {
            element.SetValue(DefaultSizePartProperty, value);
        }

        public static double GetDefaultSizePart(DependencyObject element)
        {
            return (double)element.GetValue(DefaultSizePartProperty);
        }

        /// <summary>
        /// Only definitions with a positive share are included, each keyed by its index; unmarked
        /// ones keep the default of 0 and are skipped.
        /// </summary>
        public static GridInfoS GetDefaultGridInfo(this Grid grid)
        {
            var gridInfo = new GridInfoS();

            for (var i = 0; i < grid.ColumnDefinitions.Count; i++)
            {
                var defaultRelativeSize = (double)grid.ColumnDefinitions[i].GetValue(DefaultSizePartProperty);
                if (defaultRelativeSize > 0)
                {
                    // The share acts as a divisor: share 4 on a grid 1200 wide gives 300. Before
                    // layout ActualWidth is 0, so every length comes out as 0.
                    gridInfo.Columns.Add(new GridDefinitionS { Index = i, Length = grid.ActualWidth / defaultRelativeSize });
                }
            }
            for (var i = 0; i < grid.RowDefinitions.Count; i++)
            {
                var defaultRelativeSize = (double)grid.RowDefinitions[i].GetValue(DefaultSizePartProperty);
                if (defaultRelativeSize > 0)
                {
                    // Rows follow the same rule against ActualHeight.
                    gridInfo.Rows.Add(new GridDefinitionS { Index = i, Length = grid.ActualHeight / defaultRelativeSize });
                }
            }
            return gridInfo;
        }
    }
}
