/*
 * Lays out toolbar children from left to right in one row. When they do not fit the available
 * width, an item is either shrunk to icon size and marked IsTrimmed, or measured to zero, marked
 * IsHidden and added to an overflow list. Both flags are inherited attached properties, so
 * elements inside each child can react to them. After each measure pass the overflow list is
 * pushed to OverflowingItemsHost, and a list of only separators is withheld. Arrange then places
 * each child at its measured width.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Tools.Converters;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarStripePanel : Panel
    {
        /// <summary>
        /// Inherits lets the descendants of a child read the flag that the panel sets on that
        /// child.
        /// </summary>
        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.RegisterAttached("IsHidden", typeof(bool), typeof(ToolbarStripePanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty IsTrimmedProperty =
            DependencyProperty.RegisterAttached("IsTrimmed", typeof(bool), typeof(ToolbarStripePanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetIsHidden(DependencyObject element, bool value)
        {
            element.SetValue(IsHiddenProperty, value);
        }

        public static bool GetIsHidden(DependencyObject element)
        {
            return (bool)element.GetValue(IsHiddenProperty);
        }

        public static void SetIsTrimmed(DependencyObject element, bool value)
        {
            element.SetValue(IsTrimmedProperty, value);
        }

        public static bool GetIsTrimmed(DependencyObject element)
        {
            return (bool)element.GetValue(IsTrimmedProperty);
        }

        public IOverflowingItemsHost OverflowingItemsHost
        {
            get { return (IOverflowingItemsHost)GetValue(OverflowingItemsHostProperty); }
            set { SetValue(OverflowingItemsHostProperty, value); }
        }

        public static readonly DependencyProperty OverflowingItemsHostProperty =
            DependencyProperty.Register("OverflowingItemsHost", typeof(IOverflowingItemsHost), typeof(ToolbarStripePanel), new PropertyMetadata(null, OnOverflowingItemsHostChanged));

        /// <summary>
        /// Pushes the last measured overflow list to a newly set host; setting the host to null
        /// does nothing here.
        /// </summary>
        private static void OnOverflowingItemsHostChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var toolbarStripePanel = (ToolbarStripePanel)sender;
            var itemsHost = e.NewValue as IOverflowingItemsHost;
            if (toolbarStripePanel == null || itemsHost == null)
                return;
            toolbarStripePanel.SetOverflowItems();
        }

        /// <summary>
        /// Replaced by a new collection at the start of each measure pass, so the host receives a
        /// new instance every time.
        /// </summary>
        private ObservableCollection<object> _overflowItems;

        protected override Size MeasureOverride(Size availableSize)
        {
            double curSize = 0.0;
            double totalSize = 0.0;
            // The row height starts at 32 and grows to the tallest child's desired height.
            double barHeight = 32.0;
            double defaultIconSize = 32;

            _overflowItems = new ObservableCollection<object>();

            // Every child must be a FrameworkElement, because the foreach casts each one.
            foreach (FrameworkElement item in InternalChildren)
            {
                item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                // curSize adds up ActualWidth from the last arrange, plus 32 for a child not yet
                // laid out whose desired height is exactly 32, so it tracks the width already
                // shown. totalSize adds up desired widths, the width the children want.
                curSize += item.ActualWidth;
                if (item.ActualWidth.Equals(0.0))
                {
                    if (item.DesiredSize.Height.Equals(defaultIconSize))
                    {
                        curSize += defaultIconSize;
                    }
                }
                totalSize += item.DesiredSize.Width;

                // Example: with 300 available and desired widths 120, 100 and 110, totalSize
                // reaches 330 at the third child and emptySpace is -30, so that child is trimmed
                // or hidden. totalSize keeps the excess in those branches, so every later child
                // also sees negative space.
                var emptySpace = availableSize.Width - totalSize;
                var isHidden = false;
                var isTrimmed = false;

                if (emptySpace < 0)
                {
                    //сжать элемент
                    var newSize = item.DesiredSize.Width + emptySpace;
                    if (newSize >= item.DesiredSize.Width)
                    {
                        item.Measure(new Size(newSize, item.DesiredSize.Height));
                        totalSize = availableSize.Width;

                    }
                    else if (!CheckIsAcceptableElement(item))
                    {
                        //пусть шлепается в More
                        item.Measure(new Size(0, 0));
                        var element = item as ContentPresenter;
                        _overflowItems.Add(element != null ? element.Content : item);
                        isHidden = true;

                    }
                    else if (availableSize.Width - curSize < 0)
                    {
                        //пусть шлепается в More
                        item.Measure(new Size(0, 0));
                        var element = item as ContentPresenter;
                        _overflowItems.Add(element != null ? element.Content : item);
                        isHidden = true;
                    }
                    else
                    {
                        // Otherwise the item is measured into a box 32 wide and as tall as the
                        // current barHeight, and marked as trimmed.
                        item.Measure(new Size(defaultIconSize, barHeight));
                        isTrimmed = true;
                    }
                }


                // The flags are rewritten on every pass, so a child that fits again loses its
                // hidden or trimmed mark.
                item.SetValue(IsHiddenProperty, isHidden);
                item.SetValue(IsTrimmedProperty, isTrimmed);
                barHeight = Math.Max(barHeight, item.DesiredSize.Height);
            }

            SetOverflowItems();

            // With unbounded width the panel asks for curSize; otherwise it takes the whole
            // available width.
            return new Size(double.IsPositiveInfinity(availableSize.Width)
                ? curSize
                : availableSize.Width, barHeight);
        }

        /// <summary>
        /// An item can be trimmed instead of hidden only in ImageAndCaption mode, and only if it is
        /// a presenter whose content is an IToolbarButtonItem with an icon of its own or an icon on
        /// its IDelegateCommandBase command. A null host gives a null mode, which is not
        /// ImageAndCaption, so the result is false.
        /// </summary>
        private bool CheckIsAcceptableElement(UIElement element)
        {
            if ((OverflowingItemsHost?.ButtonsMode) != ToolbarButtonMode.ImageAndCaption)
            {
                return false;
            }
            var button = (element as ContentPresenter)?.Content as IToolbarButtonItem;
            return button?.Icon != null || (button?.Command as IDelegateCommandBase)?.Icon != null;
        }

        private void SetOverflowItems()
        {
            // _overflowItems is null until the first measure pass, so nothing is pushed if a host is
            // set before then.
            if (OverflowingItemsHost != null && _overflowItems != null)
            {
                // All is true for an empty list too. A list of separators only is cleared, so the
                // host gets null.
                if (_overflowItems.All(x => x is ToolbarSeparator))
                {
                    _overflowItems.Clear();
                }

                // Null, not an empty collection, tells the host there is no overflow.
                OverflowingItemsHost.OverflowingItems = _overflowItems.Any() ? _overflowItems : null;
            }
        }

        /// <summary>
        /// Arrange uses each child's desired width, so hidden children measured to zero take no
        /// room, and every child gets the full row height.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double curX = 0;
            foreach (UIElement child in InternalChildren.Cast<UIElement>())
            {
                child.Arrange(new Rect(curX, 0, child.DesiredSize.Width, finalSize.Height));
                curX += child.DesiredSize.Width;
            }
            return finalSize;
        }
    }
}
