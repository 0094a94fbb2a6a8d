/*
 * Lays out ContentPresenter children in one row and collapses the ones that do not fit. Measuring
 * gives each child its natural width and stops when the running total passes the available width.
 * A child that would still get at least MinChildWidth is squeezed into the space left, and any
 * narrower one is measured to zero and collected. The collected NodeViewModel contents are then
 * published to the bound view model's HiddenNavigationPanelItems. Arranging places the children
 * left to right in reverse order, so the last child sits at the far left.
 */
using Welletec.Pilot.VisualElements.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls
{
    internal class NavigationControlPanel : Panel
    {
        public static readonly DependencyProperty NavigationControlViewModelProperty = DependencyProperty.Register(
            nameof(NavigationControlViewModel), typeof(NavigationControlViewModel), typeof(NavigationControlPanel),
            new PropertyMetadata(null));

        public NavigationControlPanel()
        {
            // Default floor of 80 units: an overflowing child with less room than this is hidden,
            // not shrunk.
            MinChildWidth = 80;
        }

        public double MinChildWidth { get; set; }

        public NavigationControlViewModel NavigationControlViewModel
        {
            get { return (NavigationControlViewModel) GetValue(NavigationControlViewModelProperty); }
            set { SetValue(NavigationControlViewModelProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double totalWidth = 0;
            double height = 0;

            var hiddenItemCollection = new ObservableCollection<NodeViewModel>();

            foreach (ContentPresenter child in InternalChildren)
            { 
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                totalWidth += child.DesiredSize.Width;
                // diff is how far the running total now runs past the available width. Once it
                // goes below zero, every later child also overflows.
                double diff = availableSize.Width - totalWidth;
                if(diff < 0)
                {
                    // The width left for this child. Example: available 330 with children 120, 120
                    // and 120 gives 330 - 240 = 90, which is at least 80, so the third child is
                    // shrunk to 90. With available 300 it would get 60 and be hidden.
                    double itemWidth = child.DesiredSize.Width + diff;
                    if(itemWidth >= MinChildWidth)
                    {
                        child.Measure(new Size(itemWidth, child.DesiredSize.Height));
                        totalWidth = availableSize.Width;
                    }
                    else
                    {
                        // Measuring at zero gives the child a zero desired size, so arrange gives
                        // it no width. totalWidth keeps its natural width, so every later child is
                        // hidden too.
                        child.Measure(new Size(0, 0));
                        hiddenItemCollection.Add((NodeViewModel) child.Content);
                    }
                }
                height = System.Math.Max(height, child.DesiredSize.Height);
            }

            if (NavigationControlViewModel != null)
            {
                // A new collection replaces the old one on every measure pass, so bindings see
                // only the children hidden by the latest layout.
                NavigationControlViewModel.HiddenNavigationPanelItems = hiddenItemCollection;
            }

            // With unbounded width the panel asks for the sum of the children's widths. Otherwise
            // it fills the width it was offered.
            return new Size(double.IsPositiveInfinity(availableSize.Width) ? totalWidth : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double xoffset = 0;

            // Reverse order: the last child is placed at x = 0. Hidden children have zero width,
            // so they add nothing to the offset.
            foreach (UIElement child in InternalChildren.Cast<UIElement>().Reverse())
            {
                child.Arrange(new Rect(xoffset, 0, child.DesiredSize.Width, child.DesiredSize.Height));
                xoffset += child.DesiredSize.Width; 
            }

            return finalSize;
        }
    }
}
