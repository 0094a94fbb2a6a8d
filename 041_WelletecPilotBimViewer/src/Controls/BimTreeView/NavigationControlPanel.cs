/*
 * Lays out its children, the ContentPresenters of the nodes, in one row from left to right at
 * their desired widths. When the row overflows, the child that crosses the edge is narrowed to the
 * space left if that is at least MinChildWidth. Otherwise that child is measured at zero and its
 * node is recorded as hidden. The hidden nodes of each measure pass are published as the
 * HiddenNodes attached property of ItemsControl.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    internal class NavigationControlPanel : Panel
    {
        /// <summary>
        /// Set on the ItemsControl rather than the panel, and replaced by a new collection on every
        /// measure pass.
        /// </summary>
        public static readonly DependencyProperty HiddenNodesProperty = DependencyProperty.RegisterAttached(
            "HiddenNodes",
            typeof(ObservableCollection<ISelectableTreeNode>),
            typeof(NavigationControlPanel),
            new PropertyMetadata(null));

        public static void SetHiddenNodes(DependencyObject element, ObservableCollection<ISelectableTreeNode> value)
        {
            element.SetValue(HiddenNodesProperty, value);
        }

        public static ObservableCollection<ISelectableTreeNode> GetHiddenNodes(DependencyObject element)
        {
            return (ObservableCollection<ISelectableTreeNode>)element.GetValue(HiddenNodesProperty);
        }

        public static readonly DependencyProperty ItemsControlProperty = DependencyProperty.Register(
            "ItemsControl", typeof(ItemsControl), typeof(NavigationControlPanel), new PropertyMetadata(null));

        public ItemsControl ItemsControl
        {
            get { return (ItemsControl)GetValue(ItemsControlProperty); }
            set { SetValue(ItemsControlProperty, value); }
        }

        public NavigationControlPanel()
        {
            MinChildWidth = 80;
        }

        public double MinChildWidth { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            double desiredWidth = 0.0;
            double maxHeight = 0.0;
            var hiddenNodes = new ObservableCollection<ISelectableTreeNode>();
            // Every child must be a ContentPresenter, and the Content of a hidden child must be an
            // ISelectableTreeNode, or the casts throw.
            foreach (ContentPresenter child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                desiredWidth += child.DesiredSize.Width;
                // Example with 320 available, MinChildWidth 80 and widths 120, 100 and 150: the
                // third child brings desiredWidth to 370 and delta to -50, so it is remeasured at
                // 100 and desiredWidth becomes 320. With 290 available, delta is -80, the
                // remaining 70 is below 80, and the child is hidden.
                var delta = availableSize.Width - desiredWidth;
                if (delta < 0)
                {
                    var fixedWidth = child.DesiredSize.Width + delta;
                    if (fixedWidth >= MinChildWidth)
                    {
                        child.Measure(new Size(fixedWidth, child.DesiredSize.Height));
                        // After any overflow, each later child also overflows by at least its full
                        // width, so its fixedWidth is 0 or less and it is hidden unless
                        // MinChildWidth is 0 or less.
                        desiredWidth = availableSize.Width;
                    }
                    else
                    {
                        // Measuring at 0 by 0 clips the child's DesiredSize to zero, so
                        // ArrangeOverride gives it no width.
                        child.Measure(new Size(0, 0));
                        hiddenNodes.Add((ISelectableTreeNode)child.Content);
                    }
                }

                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
            }

            if (ItemsControl != null)
                SetHiddenNodes(ItemsControl, hiddenNodes);

            // With unbounded width nothing overflows and the panel asks for the summed width;
            // otherwise it takes all the available width.
            return new Size(double.IsPositiveInfinity(availableSize.Width) ? desiredWidth : availableSize.Width, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double left = 0.0;
            foreach (var child in InternalChildren.Cast<UIElement>())
            {
                // Children are placed at their last desired sizes rather than from finalSize, so
                // hidden ones take zero width and a narrowed one takes its fixed width.
                child.Arrange(new Rect(left, 0.0, child.DesiredSize.Width, child.DesiredSize.Height));
                left += child.DesiredSize.Width;
            }

            return finalSize;
        }
    }
}
