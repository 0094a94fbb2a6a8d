/*
 * Attached properties and an extension method that work out a default row and column layout for a
 * Grid. A definition's DefaultSizePart divides the grid's current actual width or height. For a
 * column only, positive infinity means "use the grid's InheritedDefaultSizePar", a value that
 * flows down the element tree from an ancestor. GetDefaultGridInfo returns the result as pixel
 * lengths in the GridInfoS form that GridInfoS.ApplyToGrid accepts.
 */
using System.Windows;
using System.Windows.Controls;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public static class GridInfoEx
    {
        /// <summary>
        /// The Inherits option lets a value set on an ancestor reach the grid without being set on
        /// it directly; the default is 0.
        /// </summary>
        public static readonly DependencyProperty InheritedDefaultSizeParProperty = DependencyProperty.RegisterAttached("InheritedDefaultSizePar", typeof (double), typeof (GridInfoEx), new FrameworkPropertyMetadata(0.0,FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// Defaults to 0, which leaves a definition out of the default layout.
        /// </summary>
        public static readonly DependencyProperty DefaultSizePartProperty = DependencyProperty.RegisterAttached("DefaultSizePart", typeof (double), typeof (GridInfoS), new PropertyMetadata(0.0));

        public static void SetInheritedDefaultSizePar(DependencyObject element, double value)
        {
            element.SetValue(InheritedDefaultSizeParProperty, value);
        }

        public static double GetInheritedDefaultSizePar(DependencyObject element)
        {
            return (double) element.GetValue(InheritedDefaultSizeParProperty);
        }

        public static void SetDefaultSizePart(DependencyObject element, double value)
        {
            element.SetValue(DefaultSizePartProperty, value);
        }

        public static double GetDefaultSizePart(DependencyObject element)
        {
            return (double) element.GetValue(DefaultSizePartProperty);
        }

        public static GridInfoS GetDefaultGridInfo(this Grid grid)
        {
            var gridInfo=new GridInfoS();
            for (var i = 0; i < grid.ColumnDefinitions.Count; i++)
            {                
                var defaultSizePart = (double)grid.ColumnDefinitions[i].GetValue(DefaultSizePartProperty);
                // This redirect exists only in the column loop; rows use their own value as given.
                if (double.IsPositiveInfinity(defaultSizePart))
                {
                    // Read from the grid itself, so the value comes from the grid or is inherited
                    // from one of its ancestors.
                    defaultSizePart = (double)grid.GetValue(InheritedDefaultSizeParProperty);
                }                 
                // Zero and negative parts are skipped. Example: ActualWidth 600 with part 3 gives
                // Lenght 200 and IsStar false, i.e. a pixel width. Before layout, ActualWidth is
                // 0, so every length comes out as 0.
                if (defaultSizePart>0)
                    gridInfo.Columns.Add(new GridDefinitionS { Index = i, Lenght = grid.ActualWidth / defaultSizePart });
            }

            for (var i = 0; i < grid.RowDefinitions.Count; i++)
            {
                var defaultSizePart = (double)grid.RowDefinitions[i].GetValue(DefaultSizePartProperty);
                // A row whose part is positive infinity passes this test and gets length
                // ActualHeight / infinity, which is 0.
                if (defaultSizePart>0)
                    gridInfo.Rows.Add(new GridDefinitionS{Index=i,Lenght = grid.ActualHeight / defaultSizePart});
            }
            return gridInfo;
        }
    }
}
