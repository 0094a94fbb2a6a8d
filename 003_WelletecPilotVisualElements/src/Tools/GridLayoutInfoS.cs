using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Welletec.Pilot.Common;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Serializable snapshot of a DataGrid's columns (order and width, each by its attached
    /// GridColumnInfoS.Id, else by its position in Columns) and of the column it is sorted by.
    /// </summary>
    [Serializable]
    public class GridLayoutInfoS
    {
        private List<GridColumnInfoS> _columns = new List<GridColumnInfoS>();

        public List<GridColumnInfoS> Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        /// <summary>
        /// Position in Columns of the sorted column; -1 when none is.
        /// </summary>
        public int SortColumnIndex { get; set; } = -1;

        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// The further sorts, by property, after the sorted column's.
        /// </summary>
        public List<SortStateS> SortDescriptions { get; set; } = new List<SortStateS>();

        /// <summary>
        /// No column layout, sorted by the grid's first column.
        /// </summary>
        public static GridLayoutInfoS GetSortByFirstColumnLayout(ListSortDirection direction)
        {
            return new GridLayoutInfoS { SortColumnIndex = 0, SortDirection = direction };
        }

        public static GridLayoutInfoS FromDataGrid(DataGrid dataGrid)
        {
            var layout = new GridLayoutInfoS();
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                var column = dataGrid.Columns[i];
                layout.Columns.Add(new GridColumnInfoS
                {
                    Id = GetKey(column, i),
                    DisplayIndex = column.DisplayIndex,
                    Width = column.Width.Value,
                    WidthUnitType = column.Width.UnitType
                });
                if (column.SortDirection.HasValue && layout.SortColumnIndex < 0)
                {
                    layout.SortColumnIndex = i;
                    layout.SortDirection = column.SortDirection.Value;
                }
            }
            var sortPath = layout.SortColumnIndex < 0 ? null : dataGrid.Columns[layout.SortColumnIndex].SortMemberPath;
            foreach (var sort in dataGrid.Items.SortDescriptions.Where(d => d.PropertyName != sortPath))
                layout.SortDescriptions.Add(new SortStateS(sort.PropertyName, sort.Direction));
            return layout;
        }

        /// <summary>
        /// Stored columns the grid no longer has, and a display index past its columns, are
        /// skipped. The sort applies to a column with a sort member path only.
        /// </summary>
        public static void ApplyToDataGrid(DataGrid dataGrid, GridLayoutInfoS layout)
        {
            if (layout == null)
                return;

            var columns = dataGrid.Columns.Select((c, i) => new { Column = c, Key = GetKey(c, i) }).ToList();
            foreach (var info in layout.Columns.OrderBy(x => x.DisplayIndex))
            {
                var column = columns.FirstOrDefault(x => x.Key == info.Id)?.Column;
                if (column == null)
                    continue;
                if (info.Width > 0 && !double.IsInfinity(info.Width))
                    column.Width = new DataGridLength(info.Width, info.WidthUnitType);
                if (info.DisplayIndex >= 0 && info.DisplayIndex < dataGrid.Columns.Count)
                    column.DisplayIndex = info.DisplayIndex;
            }

            if (layout.SortColumnIndex < 0 || layout.SortColumnIndex >= dataGrid.Columns.Count)
                return;
            var sortColumn = dataGrid.Columns[layout.SortColumnIndex];
            if (string.IsNullOrEmpty(sortColumn.SortMemberPath))
                return;
            dataGrid.Items.SortDescriptions.Clear();
            dataGrid.Items.SortDescriptions.Add(new SortDescription(sortColumn.SortMemberPath, layout.SortDirection));
            foreach (var column in dataGrid.Columns)
                column.SortDirection = null;
            sortColumn.SortDirection = layout.SortDirection;
            foreach (var sort in layout.SortDescriptions ?? new List<SortStateS>())
                dataGrid.Items.SortDescriptions.Add(new SortDescription(sort.PropertyName, sort.SortDirection));
        }

        private static string GetKey(DataGridColumn column, int index)
        {
            var id = GridColumnInfoS.GetId(column);
            return string.IsNullOrEmpty(id) ? index.ToString() : id;
        }
    }
}
