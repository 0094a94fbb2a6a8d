 /*
  * Replaces a DataGrid's built-in column sorting with a natural-order comparer chosen per column.
  * Setting EnableCustomSort on a grid hooks its Sorting event. Each header click computes the next
  * direction, and PerformCustomSort installs a NaturalSortComparer on the grid's default
  * ListCollectionView, keyed by the column's SortMemberPath. Only when that succeeds is the
  * column's direction updated and the event marked handled; otherwise the grid sorts in its usual
  * way.
  */
 using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Установка этого property запрещает использовать стандартные механизмы сортировки Datagrid а разрешает задать
    /// CustomRulle сортировки определёнными атрибутом Comparer attached property
    /// причём направление сортировки каждая колонка DataGridColumn содержит свои значения SortMemberPath SortDirection Header
    /// </summary>
    public class DataGridSortBehavior
    {
        /// <summary>
        /// Defaults to false. Its change callback is what wires up the grid, so this property must
        /// be set on a DataGrid.
        /// </summary>
        public static readonly DependencyProperty EnableCustomSortProperty =
            DependencyProperty.RegisterAttached("EnableCustomSort", typeof (bool),
                                                typeof (DataGridSortBehavior),
                                                new PropertyMetadata(false, OnEnableCustomSortChanged));

        /// <summary>
        /// This value is read from each column, not from the grid. Columns left at Default are
        /// sorted by the grid's own mechanism.
        /// </summary>
        public static readonly DependencyProperty ComparerProperty =
            DependencyProperty.RegisterAttached("Comparer", typeof (DataGridColumnSortComparer),
                                                typeof (DataGridSortBehavior),
                                                new PropertyMetadata(DataGridColumnSortComparer.Default));

        public static bool GetEnableCustomSort(DependencyObject obj)
        {
            return (bool) obj.GetValue(EnableCustomSortProperty);
        }

        public static void SetEnableCustomSort(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableCustomSortProperty, value);
        }

        public static DataGridColumnSortComparer GetComparer(DependencyObject obj)
        {
            return (DataGridColumnSortComparer) obj.GetValue(ComparerProperty);
        }

        public static void SetComparer(DependencyObject obj, DataGridColumnSortComparer value)
        {
            obj.SetValue(ComparerProperty, value);
        }

        private static void OnEnableCustomSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = d as DataGrid;
            // A host that is not a DataGrid throws at the moment the property is set.
            if (!(d is DataGrid))
            {
                throw new NotSupportedException(
                    "EnableCustomSort behavior can be attached to a DataGrid instance only");
            }

            // A handler is attached on every change of the value, even when it becomes false. The
            // handler rechecks the flag through PerformCustomSort, so a disabled grid keeps its
            // default sorting.
            dataGrid.Sorting += (o, args) =>
                                    {
                                        var column = args.Column;
                                        // The direction flips from the column's current one:
                                        // Ascending becomes Descending, while Descending or no
                                        // direction (null) becomes Ascending.
                                        var nextDirection = GetNextDirection(column.SortDirection);

                                        // Attempt to perform custom sorting
                                        if (PerformCustomSort((DataGrid) o, column, nextDirection))
                                        {
                                            // SortDirection and Handled are set only after a
                                            // successful sort. This keeps the header arrow in step
                                            // with the real order and stops the grid from applying
                                            // its own sort on top.
                                            column.SortDirection = nextDirection;
                                            args.Handled = true;
                                        }
                                    };
        }

        /// <summary>
        /// Returns true only when three conditions hold: custom sorting is enabled on the grid, the
        /// column asks for NaturalOrder, and the default view of ItemsSource is a
        /// ListCollectionView. Being public, it can also be called to sort from code.
        /// </summary>
        public static bool PerformCustomSort(DataGrid dataGrid, DataGridColumn column,
                                             ListSortDirection direction)
        {
            // Attempt to perform custom sorting

            if (!GetEnableCustomSort(dataGrid))
            {
                return false;
            }

            if (GetComparer(column) == DataGridColumnSortComparer.NaturalOrder)
            {
                // The default view is shared by everything bound to the same source through its
                // default view, so they all see this ordering.
                var collectionView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) as ListCollectionView;

                if (collectionView != null)
                {
                    // Assigning CustomSort replaces the view's previous ordering and clears its
                    // SortDescriptions, so only one column orders the rows at a time.
                    collectionView.CustomSort = new NaturalSortComparer(direction,
                                                                        new MemberPathPropertyResolver(
                                                                            column.SortMemberPath));
                    return true;
                }
            }
            return false;
        }
        
        private static ListSortDirection GetNextDirection(ListSortDirection? direction)
        {
            return (direction == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }
    }
}
