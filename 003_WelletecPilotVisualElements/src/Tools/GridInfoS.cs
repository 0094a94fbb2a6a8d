/*
 * Serializable snapshot of a WPF Grid's row and column sizes. FromGrid records each star or pixel
 * definition with its index, telling the two kinds apart by reading the non-public
 * DefinitionBase.SizeType through reflection. ApplyToGrid writes stored lengths back by index.
 * Definitions of any other size type are not recorded, so they keep whatever size the grid already
 * has.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    [Serializable]
    public class GridInfoS
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be filled or applied without any setup.
        /// </summary>
        private List<GridDefinitionS> _columns = new List<GridDefinitionS>();        

        private List<GridDefinitionS> _rows = new List<GridDefinitionS>();

        public List<GridDefinitionS> Columns
        {
            get { return _columns; }
            // The setter accepts any list, including null; ApplyToGrid would then throw
            // NullReferenceException in its foreach.
            set { _columns = value; }
        }

        public List<GridDefinitionS> Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        /// <summary>
        /// Entries are matched to definitions only by Index. The order of the lists does not
        /// matter, and a later entry with the same index overwrites an earlier one.
        /// </summary>
        public static void ApplyToGrid(Grid grid, GridInfoS gridInfo)
        {
            foreach (var item in gridInfo.Columns)
            {
                // Entries whose Index is past the grid's current count are skipped, so a layout
                // saved from a larger grid still applies to the definitions that exist. Example:
                // Lenght 2 with IsStar true becomes GridLength(2, Star), i.e. "2*".
                if (item.Index < grid.ColumnDefinitions.Count)
                    grid.ColumnDefinitions[item.Index].Width = new GridLength(item.Lenght,
                                                                              item.IsStar
                                                                                  ? GridUnitType.Star
                                                                                  : GridUnitType.Pixel);
            }
            foreach (var item in gridInfo.Rows)
            {
                if (item.Index < grid.RowDefinitions.Count)
                    grid.RowDefinitions[item.Index].Height = new GridLength(item.Lenght,
                                                                            item.IsStar
                                                                                ? GridUnitType.Star
                                                                                : GridUnitType.Pixel);
            }
        }

        public static GridInfoS FromGrid(Grid grid)
        {
            var gridInfo = new GridInfoS();
            for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
            {
                var item = grid.ColumnDefinitions[i];
                // A definition can match at most one of the two checks, so each index is recorded
                // at most once.
                if (IsStarType(item))
                    gridInfo.Columns.Add(
                    new GridDefinitionS { Index = i, Lenght = item.Width.Value, IsStar = true });
                if (IsPixelType(item))
                    gridInfo.Columns.Add(
                    new GridDefinitionS { Index = i, Lenght = item.Width.Value});
            }
            for (int i = 0; i < grid.RowDefinitions.Count; i++)
            {
                var item = grid.RowDefinitions[i];
                if (IsStarType(item))
                    gridInfo.Rows.Add(new GridDefinitionS { Index = i, Lenght = item.Height.Value, IsStar = true });
                if (IsPixelType(item))
                    gridInfo.Rows.Add(new GridDefinitionS { Index = i, Lenght = item.Height.Value});
            }
            return gridInfo;
        }

        private static bool IsStarType(DefinitionBase definition)
        {
            // The non-public SizeType value is converted to its underlying integer and compared
            // with a constant; this property lookup is repeated on every call.
            return Convert.ToInt32(typeof (DefinitionBase).GetProperty("SizeType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(definition, null)) == 4;
        }

        private static bool IsPixelType(DefinitionBase definition)
        {
            return Convert.ToInt32(typeof (DefinitionBase).GetProperty("SizeType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(definition, null)) == 1;
        }
    }
}
