/*
 * Captures and restores the sizes of a WPF Grid's rows and columns as serializable entries.
 * FromGrid reads each definition's unit by reflection and records star and pixel sizes together
 * with their index. ApplyToGrid writes the stored entries back by index. Definitions of any other
 * unit are not recorded, so they keep whatever size the grid's layout defines.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class GridInfoS
    {
        public List<GridDefinitionS> Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public List<GridDefinitionS> Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        /// <summary>
        /// Entries are matched by their Index, not by their position in the list. An entry that
        /// points past the grid's current count is ignored: a saved column Index 3 on a grid with 2
        /// columns changes nothing.
        /// </summary>
        public static void ApplyToGrid(Grid grid, GridInfoS gridInfo)
        {
            foreach (var columnDefinition in gridInfo.Columns)
            {
                // IsStar false is applied as pixels, which matches the two kinds FromGrid records.
                if (columnDefinition.Index < grid.ColumnDefinitions.Count)
                    grid.ColumnDefinitions[columnDefinition.Index].Width =
                        new System.Windows.GridLength(
                        columnDefinition.Length, 
                        columnDefinition.IsStar ? System.Windows.GridUnitType.Star : System.Windows.GridUnitType.Pixel);
            }
                
            foreach (var rowDefinition in gridInfo.Rows)
            {
                if (rowDefinition.Index < grid.RowDefinitions.Count)
                    grid.RowDefinitions[rowDefinition.Index].Height =
                        new System.Windows.GridLength(
                        rowDefinition.Length,
                        rowDefinition.IsStar ? System.Windows.GridUnitType.Star : System.Windows.GridUnitType.Pixel);
            }
        }

        public static GridInfoS FromGrid(Grid grid)
        {
            var gridInfo = new GridInfoS();

            for (var i = 0; i < grid.ColumnDefinitions.Count; i++)
            {
                ColumnDefinition column = grid.ColumnDefinitions[i];
                // The two checks exclude each other, so each column gives at most one entry. For
                // star sizes Width.Value is the weight, so 2* is stored as Length 2.
                if (IsStarType(column))
                    gridInfo.Columns.Add(new GridDefinitionS
                    {
                        Index = i,
                        Length = column.Width.Value,
                        IsStar = true
                    });

                // IsStar stays at its default false here, which ApplyToGrid reads back as pixels.
                if (IsPixelType(column))
                    gridInfo.Columns.Add(new GridDefinitionS
                    {
                        Index = i,
                        Length = column.Width.Value
                    });
            }

            for (var i = 0; i < grid.RowDefinitions.Count; i++)
            {
                RowDefinition row = grid.RowDefinitions[i];
                if (IsStarType(row))
                    gridInfo.Rows.Add(new GridDefinitionS
                    {
                        Index = i,
                        Length = row.Height.Value,
                        IsStar = true
                    });

                if (IsPixelType(row))
                    gridInfo.Rows.Add(new GridDefinitionS
                    {
                        Index = i,
                        Length = row.Height.Value
                    });
            }

            return gridInfo;
        }

        /// <summary>
        /// Reads DefinitionBase's non-public SizeType by reflection and compares its integer value
        /// with a fixed constant, so the result depends on WPF internals rather than on the public
        /// GridLength.
        /// </summary>
        private static bool IsStarType(DefinitionBase definition)
        {
            return Convert.ToInt32(
                typeof(DefinitionBase).GetProperty("SizeType", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(definition, null)) == 4;
        }

        private static bool IsPixelType(DefinitionBase definition)
        {
            return Convert.ToInt32(
                typeof (DefinitionBase).GetProperty("SizeType", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(definition, null)) == 1;
        }

        /// <summary>
        /// Both lists start empty, so FromGrid can add to them directly and ApplyToGrid on a fresh
        /// instance changes nothing.
        /// </summary>
        private List<GridDefinitionS> _columns = new List<GridDefinitionS>();
        private List<GridDefinitionS> _rows = new List<GridDefinitionS>();
    }
}
