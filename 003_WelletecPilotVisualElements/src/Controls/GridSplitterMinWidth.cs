/*
 * Lets the user drag, or move with the arrow keys, a thin control placed directly in a Grid to
 * shift the boundary between two adjacent columns or rows. The mouse handlers capture the pointer,
 * track its position in grid coordinates and pass each small delta to ResizeColumns or ResizeRows.
 * OnKeyDown passes plus or minus KeyboardIncrement to the same methods. Both methods first work
 * out the axis and the pair of tracks from ResizeDirection, ResizeBehavior and the control's
 * alignment and size. They then clamp the delta to both tracks' Min and Max sizes and write new
 * pixel or star lengths inside one BeginInit/EndInit pair. The dragging flag and lastPosition are
 * the only state shared between the mouse handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// A simple splitter control that resizes a Grid.Column or Grid.Row.
    /// </summary>
    public class GridSplitterMinWidth : Control
    {
        /// <summary>
        /// Pixels moved per arrow key press unless KeyboardIncrement is set; it is used as the
        /// default value of that dependency property.
        /// </summary>
        private const double DefaultKeyboardIncrement = 1;

        public GridSplitterMinWidth()
        {
            // Focus and a tab stop are needed for OnKeyDown to receive arrow keys; the left-button
            // handler also calls Focus, so a click makes keyboard resizing available.
            Focusable = true;
            IsTabStop = true;

            //For Mouse
            DetermineResizeCursor();
            // Before layout, ActualWidth and ActualHeight are zero, so in Auto mode with both
            // alignments Stretch the cursor set above resolves to columns; refreshing on
            // MouseEnter picks up the real size and alignment.
            MouseEnter += UserControl_MouseEnter;
            MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
            MouseMove += UserControl_MouseMove;
            MouseLeftButtonUp += UserControl_MouseLeftButtonUp;
        }

        /// <summary>
        /// Registers the three dependency properties and points the default style key at this type,
        /// so its style is looked up under GridSplitterMinWidth.
        /// </summary>
        static GridSplitterMinWidth()
        {
            ResizeBehaviorProperty = DependencyProperty.Register(
                "ResizeBehavior",
                typeof(GridResizeBehavior),
                typeof(GridSplitterMinWidth),
                new PropertyMetadata(GridResizeBehavior.BasedOnAlignment));

            // A change of direction refreshes the resize cursor at once through the callback.
            ResizeDirectionProperty = DependencyProperty.Register(
                "ResizeDirection",
                typeof(GridResizeDirection),
                typeof(GridSplitterMinWidth),
                new PropertyMetadata(GridResizeDirection.Auto, OnResizeDirectionChanged));

            KeyboardIncrementProperty = DependencyProperty.Register(
                "KeyboardIncrement",
                typeof(double),
                typeof(GridSplitterMinWidth),
                new FrameworkPropertyMetadata(DefaultKeyboardIncrement));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GridSplitterMinWidth),
                new FrameworkPropertyMetadata(typeof(GridSplitterMinWidth)));
        }

        /// <summary>
        /// Identifies the ResizeBehavior dependency property.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviorProperty;

        /// <summary>
        /// Gets or sets how columns are affected relative to the direction of the GridSplitter.
        /// </summary>
        public GridResizeBehavior ResizeBehavior
        {
            get
            {
                return (GridResizeBehavior)GetValue(ResizeBehaviorProperty);
            }
            set
            {
                SetValue(ResizeBehaviorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ResizeDirection dependency property.
        /// </summary>
        public static readonly DependencyProperty ResizeDirectionProperty;

        /// <summary>
        /// Gets or sets a value that indicates whether the GridSplitter resizes rows or columns.
        /// </summary>
        public GridResizeDirection ResizeDirection
        {
            get
            {
                return (GridResizeDirection)GetValue(ResizeDirectionProperty);
            }
            set
            {
                SetValue(ResizeDirectionProperty, value);
            }
        }

        /// <summary>
        /// Static property-changed callback that forwards to the instance overload; the new value
        /// is read back from the property rather than taken from e.NewValue.
        /// </summary>
        private static void OnResizeDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridSplitterMinWidth splitter = (GridSplitterMinWidth)d;
            GridResizeDirection oldResizeDirection = (GridResizeDirection)e.OldValue;
            GridResizeDirection newResizeDirection = splitter.ResizeDirection;
            splitter.OnResizeDirectionChanged(oldResizeDirection, newResizeDirection);
        }

        /// <summary>
        /// Notification that the resize direction has changed.
        /// </summary>
        /// <param name="oldResizeDirection"></param>
        /// <param name="newResizeDirection"></param>
        protected virtual void OnResizeDirectionChanged(GridResizeDirection oldResizeDirection, GridResizeDirection newResizeDirection)
        {
            // Keeps the cursor arrow matched to the axis the splitter will now resize.
            DetermineResizeCursor();
        }

        /// <summary>
        /// Identifies the KeyboardIncrement dependency property.
        /// </summary>
        public static readonly DependencyProperty KeyboardIncrementProperty;

        /// <summary>
        /// Gets or sets a value that represent the number of pixels by which the splitter 
        /// moves the adjacent splitter when the Left, Up Right, or Down arrow key is pressed.
        /// </summary>
        public double KeyboardIncrement
        {
            get
            {
                return (double)GetValue(KeyboardIncrementProperty);
            }
            set
            {
                SetValue(KeyboardIncrementProperty, value);
            }
        }


        /// <summary>
        /// Turns Auto into a concrete axis, while explicit Columns or Rows pass through. In Auto, a
        /// splitter not stretched horizontally resizes columns, and one stretched horizontally but
        /// not vertically resizes rows. One stretched both ways picks by shape: 5 wide by 300 tall
        /// gives 5 &lt;= 300, so Columns, and 300 wide by 5 tall gives Rows. A square, including
        /// the 0 by 0 size before layout, resolves to Columns.
        /// </summary>
        private GridResizeDirection DetermineEffectiveResizeDirection()
        {
            if (ResizeDirection == GridResizeDirection.Columns)
            {
                return GridResizeDirection.Columns;
            }
            else if (ResizeDirection == GridResizeDirection.Rows)
            {
                return GridResizeDirection.Rows;
            }

            // ResizeDiretion = Auto
            if (HorizontalAlignment != HorizontalAlignment.Stretch)
            {
                return GridResizeDirection.Columns;
            }

            if (HorizontalAlignment == HorizontalAlignment.Stretch && VerticalAlignment != VerticalAlignment.Stretch)
            {
                return GridResizeDirection.Rows;
            }

            if (HorizontalAlignment == HorizontalAlignment.Stretch && VerticalAlignment == VerticalAlignment.Stretch && ActualWidth <= ActualHeight)
            {
                return GridResizeDirection.Columns;
            }

            return GridResizeDirection.Rows;
        }

        /// <summary>
        /// Turns BasedOnAlignment into a concrete pair, while explicit values pass through. On the
        /// row axis, Top pairs the previous row with the splitter's own row, Bottom pairs its own
        /// row with the next, and anything else pairs previous and next; the column axis does the
        /// same with Left and Right. Example: a splitter in column 2 aligned Right yields
        /// CurrentAndNext, so columns 2 and 3 are resized.
        /// </summary>
        private GridResizeBehavior DetermineEffectiveResizeBehavior()
        {
            if (ResizeBehavior == GridResizeBehavior.CurrentAndNext)
            {
                return GridResizeBehavior.CurrentAndNext;
            }

            if (ResizeBehavior == GridResizeBehavior.PreviousAndCurrent)
            {
                return GridResizeBehavior.PreviousAndCurrent;
            }

            if (ResizeBehavior == GridResizeBehavior.PreviousAndNext)
            {
                return GridResizeBehavior.PreviousAndNext;
            }

            // ResizeBehavior = BasedOnAlignment
            if (DetermineEffectiveResizeDirection() == GridResizeDirection.Rows)
            {
                if (VerticalAlignment == VerticalAlignment.Top)
                {
                    return GridResizeBehavior.PreviousAndCurrent;
                }

                if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    return GridResizeBehavior.CurrentAndNext;
                }

                return GridResizeBehavior.PreviousAndNext;
            }

            if (HorizontalAlignment == HorizontalAlignment.Left)
            {
                return GridResizeBehavior.PreviousAndCurrent;
            }

            if (HorizontalAlignment == HorizontalAlignment.Right)
            {
                return GridResizeBehavior.CurrentAndNext;
            }

            return GridResizeBehavior.PreviousAndNext;
        }

        /// <summary>
        /// Shows a horizontal double arrow for column resizing and a vertical one for row resizing.
        /// </summary>
        private void DetermineResizeCursor()
        {
            if (DetermineEffectiveResizeDirection() == GridResizeDirection.Columns)
            {
                Cursor = Cursors.SizeWE;
            }
            else
            {
                Cursor = Cursors.SizeNS;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            DetermineResizeCursor();
        }

        /// <summary>
        /// Starts a drag. Capturing the mouse keeps move and button-up events arriving after the
        /// pointer leaves the narrow splitter. GetGrid throws here when the parent is not a Grid.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse();
            var grid = GetGrid();

            // Positions are taken relative to the grid, not the splitter, because the splitter
            // itself shifts as its tracks resize and would otherwise distort the next delta.
            lastPosition = e.GetPosition(grid);
            dragging = true;
            Focus();
        }

        /// <summary>
        /// Turns pointer motion since the previous event into a delta along the resolved axis only;
        /// motion across the other axis is ignored.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging)
            {
                return;
            }

            GridResizeDirection effectiveResizeDirection = DetermineEffectiveResizeDirection();
            var grid = GetGrid();
            var position = e.GetPosition(grid);
            if (effectiveResizeDirection == GridResizeDirection.Columns)
            {
                var dx = position.X - lastPosition.X;
                ResizeColumns(grid, dx);
            }
            else
            {
                var dy = position.Y - lastPosition.Y;
                ResizeRows(grid, dy);
            }
            // Stored on every move so that deltas stay incremental; it records the raw pointer
            // position even when the resize clamps the delta.
            lastPosition = position;
        }

        /// <summary>
        /// Ends the drag; releasing capture returns mouse events to normal hit testing.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            dragging = false;
        }

        /// <summary>
        /// Pointer position in grid coordinates at the last drag event; it is meaningful only while
        /// dragging is true.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// Set by button-down and cleared by button-up; MouseMove does nothing while it is false.
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Arrow keys matching the resolved axis move the boundary by KeyboardIncrement. Left or Up
        /// shrinks the first track and grows the second, and Right or Down does the reverse. Keys
        /// for the other axis are left unhandled, so they keep their normal meaning.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (DetermineEffectiveResizeDirection() == GridResizeDirection.Columns)
            {
                if (e.Key == Key.Left)
                {
                    ResizeColumns(GetGrid(), -KeyboardIncrement);
                    e.Handled = true;
                }
                if (e.Key == Key.Right)
                {
                    ResizeColumns(GetGrid(), KeyboardIncrement);
                    e.Handled = true;
                }
            }
            else
            {
                if (e.Key == Key.Up)
                {
                    ResizeRows(GetGrid(), -KeyboardIncrement);
                    e.Handled = true;
                }
                if (e.Key == Key.Down)
                {
                    ResizeRows(GetGrid(), KeyboardIncrement);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Moves the boundary between two columns by deltaX pixels, a positive value growing the
        /// first column and shrinking the second. The pair comes from the effective behavior
        /// relative to the splitter's Grid.Column. If either index falls outside the grid, such as
        /// PreviousAndCurrent in column 0 giving index -1, nothing changes.
        /// </summary>
        private void ResizeColumns(Grid grid, double deltaX)
        {
            GridResizeBehavior effectiveResizeBehavior = DetermineEffectiveResizeBehavior();
            int column = Grid.GetColumn(this);

            int columnIndex1;
            int columnIndex2;
            switch (effectiveResizeBehavior)
            {
                case GridResizeBehavior.PreviousAndCurrent:
                    columnIndex1 = column - 1;
                    columnIndex2 = column;
                    break;
                case GridResizeBehavior.PreviousAndNext:
                    columnIndex1 = column - 1;
                    columnIndex2 = column + 1;
                    break;
                default:
                    columnIndex1 = column;
                    columnIndex2 = column + 1;
                    break;
            }

            if (columnIndex1 < 0 || columnIndex2 >= grid.ColumnDefinitions.Count)
            {
                return;
            }

            ColumnDefinition column1 = grid.ColumnDefinitions[columnIndex1];
            ColumnDefinition column2 = grid.ColumnDefinitions[columnIndex2];

            GridUnitType column1GridUnitType = column1.Width.GridUnitType;
            GridUnitType column2GridUnitType = column2.Width.GridUnitType;

            double column1ActualWidth = column1.ActualWidth;
            double column2ActualWidth = column2.ActualWidth;
            double column1MaxWidth = column1.MaxWidth;
            double column2MaxWidth = column2.MaxWidth;
            double column1MinWidth = column1.MinWidth;
            double column2MinWidth = column2.MinWidth;

            // These four checks clamp deltaX so both columns stay within their Min and Max widths,
            // with later checks overriding earlier ones. Example: column1 is 100 wide with
            // MaxWidth 150, so deltaX 80 clamps to 50. Column2 is 200 wide with MinWidth 170 and
            // would drop to 150, so deltaX becomes -Math.Min(0, -30), which is 30.
            if (column1ActualWidth + deltaX > column1MaxWidth)
            {
                deltaX = Math.Max(0, column1.MaxWidth - column1ActualWidth);
            }

            if (column1ActualWidth + deltaX < column1MinWidth)
            {
                deltaX = Math.Min(0, column1.MinWidth - column1ActualWidth);
            }

            if (column2ActualWidth - deltaX > column2MaxWidth)
            {
                deltaX = -Math.Max(0, column2.MaxWidth - column2ActualWidth);
            }

            if (column2ActualWidth - deltaX < column2MinWidth)
            {
                deltaX = -Math.Min(0, column2.MinWidth - column2ActualWidth);
            }

            // Target pixel sizes. Their sum equals the two columns' current combined width, so
            // only the boundary between them moves.
            double proposedWidth1 = column1ActualWidth + deltaX;
            double proposedWidth2 = column2ActualWidth - deltaX;
            // BeginInit defers layout until EndInit so both width changes apply together. Every
            // path after this point must reach EndInit, which is why the early return below calls
            // it.
            grid.BeginInit();
            // When a star column is involved, collect the total star weight and the pixels left
            // for star columns after subtracting every non-star column's actual width.
            double starCellsWidthSum = 0;
            double spareWidth = grid.ActualWidth;
            if (column1GridUnitType == GridUnitType.Star || column2GridUnitType == GridUnitType.Star)
            {
                foreach (ColumnDefinition c in grid.ColumnDefinitions)
                {
                    if (c.Width.GridUnitType == GridUnitType.Star)
                    {
                        starCellsWidthSum += c.Width.Value;
                    }
                    else
                    {
                        spareWidth -= c.ActualWidth;
                    }
                }
            }

            // Star columns are resized by changing their weights so that their share of spareWidth
            // matches the proposed pixels; other columns simply receive the proposed width as a
            // fixed length.
            if (column1GridUnitType == GridUnitType.Star)
            {
                if (column2GridUnitType == GridUnitType.Star)
                {
                    // With under one pixel of star space the proportion cannot be computed, so the
                    // grid is left unchanged.
                    if (spareWidth < 1) { grid.EndInit(); return; }

                    var originalColumn1Width = column1.Width.Value;

                    // Both columns are star: column1 gets the weight whose share of spareWidth is
                    // proposedWidth1, and column2 absorbs the difference so the total weight stays
                    // the same. Example: weights 1 and 2 over 300 spare pixels (100 and 200 wide)
                    // with deltaX 20 give 3 * 120 / 300 = 1.2 and 2 - 1.2 + 1 = 1.8, that is, 120
                    // and 180 pixels.
                    var column1Width = Math.Max(0, starCellsWidthSum * proposedWidth1 / spareWidth);
                    column1.Width = new GridLength(column1Width, GridUnitType.Star);
                    column2.Width = new GridLength(Math.Max(0, column2.Width.Value - column1Width + originalColumn1Width), GridUnitType.Star);
                }
                else
                {
                    // Column1 is star and column2 is fixed. actualWidth2 is the star space once
                    // column2 takes proposedWidth2, and column1's weight w is solved from w / (w +
                    // others) * space = proposedWidth1. Example: column1 1* and one other 1* share
                    // 300, column2 is 100 px, deltaX 30: space is 330, weight is 1 * 180 / 150 =
                    // 1.2, and 1.2 / 2.2 * 330 = 180.
                    var actualWidth2 = spareWidth + column2ActualWidth - proposedWidth2;
                    // Skips the update when the remaining star space would be under one pixel,
                    // which also avoids dividing by zero or by a negative number.
                    if (actualWidth2 - proposedWidth1 >= 1)
                    {
                        double column1Width = Math.Max(0, (starCellsWidthSum - column1.Width.Value) * proposedWidth1 / (actualWidth2 - proposedWidth1));
                        column1.Width = new GridLength(column1Width, GridUnitType.Star);
                    }
                }
            }
            else
            {
                // A non-star column1, including Auto, becomes a fixed Pixel width.
                column1.Width = new GridLength(proposedWidth1, GridUnitType.Pixel);
            }

            // Column2 mirrors the mixed case above; when both columns are star it was already set
            // in the first branch.
            if (column2GridUnitType == GridUnitType.Star)
            {
                if (column1GridUnitType != GridUnitType.Star)
                {
                    // Star space once column1 takes its fixed proposedWidth1, used to solve
                    // column2's weight the same way column1's was solved above.
                    var actualWidth1 = spareWidth + column1ActualWidth - proposedWidth1;
                    if (actualWidth1 - proposedWidth2 >= 1)
                    {
                        double column2Width = Math.Max(0, (starCellsWidthSum - column2.Width.Value) * proposedWidth2 / (actualWidth1 - proposedWidth2));
                        column2.Width = new GridLength(column2Width, GridUnitType.Star);
                    }
                }
            }
            else
            {
                // A non-star column2, including Auto, becomes a fixed Pixel width.
                column2.Width = new GridLength(proposedWidth2, GridUnitType.Pixel);
            }
            grid.EndInit();
        }

        /// <summary>
        /// Runs the same algorithm as ResizeColumns on RowDefinitions, Grid.Row, heights and
        /// MinHeight/MaxHeight. Here deltaX carries the vertical delta, and a positive value grows
        /// the upper row.
        /// </summary>
        private void ResizeRows(Grid grid, double deltaX)
        {
            GridResizeBehavior effectiveResizeBehavior = DetermineEffectiveResizeBehavior();
            int row = Grid.GetRow(this);

            int rowIndex1;
            int rowIndex2;
            switch (effectiveResizeBehavior)
            {
                case GridResizeBehavior.PreviousAndCurrent:
                    rowIndex1 = row - 1;
                    rowIndex2 = row;
                    break;
                case GridResizeBehavior.PreviousAndNext:
                    rowIndex1 = row - 1;
                    rowIndex2 = row + 1;
                    break;
                default:
                    rowIndex1 = row;
                    rowIndex2 = row + 1;
                    break;
            }

            if (rowIndex1 < 0 || rowIndex2 >= grid.RowDefinitions.Count)
            {
                return;
            }

            RowDefinition row1 = grid.RowDefinitions[rowIndex1];
            RowDefinition row2 = grid.RowDefinitions[rowIndex2];

            GridUnitType row1GridUnitType = row1.Height.GridUnitType;
            GridUnitType row2GridUnitType = row2.Height.GridUnitType;

            double row1ActualHeight = row1.ActualHeight;
            double row2ActualHeight = row2.ActualHeight;
            double row1MaxHeight = row1.MaxHeight;
            double row2MaxHeight = row2.MaxHeight;
            double row1MinHeight = row1.MinHeight;
            double row2MinHeight = row2.MinHeight;

            // Clamps against both rows' height limits in the same order as the column version.
            if (row1ActualHeight + deltaX > row1MaxHeight)
            {
                deltaX = Math.Max(0, row1.MaxHeight - row1ActualHeight);
            }

            if (row1ActualHeight + deltaX < row1MinHeight)
            {
                deltaX = Math.Min(0, row1.MinHeight - row1ActualHeight);
            }

            if (row2ActualHeight - deltaX > row2MaxHeight)
            {
                deltaX = -Math.Max(0, row2.MaxHeight - row2ActualHeight);
            }

            if (row2ActualHeight - deltaX < row2MinHeight)
            {
                deltaX = -Math.Min(0, row2.MinHeight - row2ActualHeight);
            }

            double proposedHeight1 = row1ActualHeight + deltaX;
            double proposedheight2 = row2ActualHeight - deltaX;
            // Layout is deferred until EndInit; the early return below also closes the pair.
            grid.BeginInit();
            double starCellsHeightSum = 0;
            double spareHeight = grid.ActualHeight;
            if (row1GridUnitType == GridUnitType.Star || row2GridUnitType == GridUnitType.Star)
            {
                foreach (RowDefinition r in grid.RowDefinitions)
                {
                    if (r.Height.GridUnitType == GridUnitType.Star)
                    {
                        starCellsHeightSum += r.Height.Value;
                    }
                    else
                    {
                        spareHeight -= r.ActualHeight;
                    }
                }
            }

            if (row1GridUnitType == GridUnitType.Star)
            {
                if (row2GridUnitType == GridUnitType.Star)
                {
                    // Under one pixel of star space leaves the rows unchanged.
                    if (spareHeight < 1) { grid.EndInit(); return; }

                    var originalRowHeight = row1.Height.Value;

                    // Both rows are star: row1's weight takes its proportional share of
                    // spareHeight, and row2 absorbs the change so the total weight is kept.
                    var row1Height = Math.Max(0, starCellsHeightSum * proposedHeight1 / spareHeight);
                    row1.Height = new GridLength(row1Height, GridUnitType.Star);
                    row2.Height = new GridLength(Math.Max(0, row2.Height.Value - row1Height + originalRowHeight), GridUnitType.Star);
                }
                else
                {
                    // Row1 is star and row2 is fixed: row1's weight is solved against the star
                    // space left after row2 takes proposedheight2.
                    var actualHeight2 = spareHeight + row2ActualHeight - proposedheight2;
                    if (actualHeight2 - proposedHeight1 >= 1)
                    {
                        double column1Width = Math.Max(0, (starCellsHeightSum - row1.Height.Value) * proposedHeight1 / (actualHeight2 - proposedHeight1));
                        row1.Height = new GridLength(column1Width, GridUnitType.Star);
                    }
                }
            }
            else
            {
                row1.Height = new GridLength(proposedHeight1, GridUnitType.Pixel);
            }

            if (row2GridUnitType == GridUnitType.Star)
            {
                if (row1GridUnitType != GridUnitType.Star)
                {
                    // Row2's weight is solved against the star space left after row1 takes its
                    // fixed height.
                    var actualHeight1 = spareHeight + row1ActualHeight - proposedHeight1;
                    if (actualHeight1 - proposedheight2 >= 1)
                    {
                        double row2Height = Math.Max(0, (starCellsHeightSum - row2.Height.Value) * proposedheight2 / (actualHeight1 - proposedheight2));
                        row2.Height = new GridLength(row2Height, GridUnitType.Star);
                    }
                }
            }
            else
            {
                row2.Height = new GridLength(proposedheight2, GridUnitType.Pixel);
            }
            grid.EndInit();
        }

        /// <summary>
        /// Returns the logical parent as a Grid. The splitter must be a direct child, since no Grid
        /// further up the tree is searched; otherwise InvalidOperationException is thrown,
        /// including on each arrow key press.
        /// </summary>
        private Grid GetGrid()
        {
            var grid = Parent as Grid;
            if (grid == null)
            {
                throw new InvalidOperationException("SimpleGridSplitter only works when hosted in a Grid.");
            }

            return grid;
        }
    }
}
