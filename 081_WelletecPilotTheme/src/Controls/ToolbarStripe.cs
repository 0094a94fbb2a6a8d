/*
 * A templated toolbar that feeds its ItemsSource into the template's items control and shows a
 * More button only while it holds overflowing items. As an IOverflowingItemsHost it receives
 * OverflowingItems from a panel such as ToolbarStripePanel. ButtonsMode, ImageAndCaption by
 * default, is read by that panel when it decides whether to trim items or move them to overflow.
 * When the source is swapped, the stripe pins its current height and restores automatic height
 * later on the dispatcher. Its automation peer reports it as a control element.
 */
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarStripe : Control, IOverflowingItemsHost
    {
        public static readonly DependencyProperty OverflowingItemsProperty =
            DependencyProperty.Register(
                "OverflowingItems",
                typeof(ObservableCollection<object>),
                typeof(ToolbarStripe), new PropertyMetadata(null, OnOverflowingItemsChanged));

        public static readonly DependencyProperty ButtonsModeProperty =
            DependencyProperty.Register(
                "ButtonsMode",
                typeof(ToolbarButtonMode),
                typeof(ToolbarStripe), new PropertyMetadata(ToolbarButtonMode.ImageAndCaption));

        /// <summary>
        /// The default list is one instance created at registration and shared by every stripe that
        /// keeps the default.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                "ItemsSource",
                typeof(IList),
                typeof(ToolbarStripe), new PropertyMetadata(new List<object>(), OnItemsSourceChanged));

        private Button _moreButton;
        private ItemsControl _itemsControl;

        public ObservableCollection<object> OverflowingItems
        {
            get { return (ObservableCollection<object>) GetValue(OverflowingItemsProperty); }
            set { SetValue(OverflowingItemsProperty, value); }
        }

        static ToolbarStripe()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarStripe),
                new FrameworkPropertyMetadata(typeof(ToolbarStripe)));
        }

        public ToolbarButtonMode ButtonsMode
        {
            get { return (ToolbarButtonMode)GetValue(ButtonsModeProperty); }
            set { SetValue(ButtonsModeProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ToolbarStripeAutomationPeer(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain PART_ToolbarStripeItemsControl, which is used at once.
            // PART_MoreButton may be missing because the overflow callback checks it for null.
            _moreButton = Template.FindName("PART_MoreButton", this) as Button;
            _itemsControl = Template.FindName("PART_ToolbarStripeItemsControl", this) as ItemsControl;
            // The source is assigned directly rather than bound, and later changes arrive through
            // OnItemsSourceChanged.
            _itemsControl.ItemsSource = ItemsSource;
        }

        private static void OnItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var stripe = (ToolbarStripe) sender;
            // Before the template is applied, the new source is only stored, and OnApplyTemplate
            // picks it up.
            if (stripe._itemsControl == null) 
                return;
            // Pinning Height to the current actual height keeps the bar steady while the new items
            // are generated. The Background-priority callback then sets NaN, which means automatic
            // height again, after work queued at higher priority.
            stripe.Height = stripe.ActualHeight;
            stripe._itemsControl.ItemsSource = e.NewValue as IEnumerable;

            stripe.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                stripe.Height = double.NaN;
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs only when the collection instance is replaced, not when items are added to it;
        /// ToolbarStripePanel supplies a new collection, or null, after each measure. Changes that
        /// arrive before the template is applied leave the button as the template defines it.
        /// </summary>
        private static void OnOverflowingItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var toolbarStripe = (ToolbarStripe) sender;
            var items = e.NewValue as ObservableCollection<object>;
            if (toolbarStripe._moreButton == null)
                return;

            // Hidden rather than Collapsed, so the button keeps its layout space; a null or empty
            // list hides it.
            toolbarStripe._moreButton.Visibility = items != null && items.Any() ? Visibility.Visible : Visibility.Hidden;

            // The repaint is queued at ApplicationIdle, so it runs after pending layout and input
            // work.
            toolbarStripe.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                toolbarStripe.InvalidateVisual();
            }), DispatcherPriority.ApplicationIdle);
        }
    }

    public class ToolbarStripeAutomationPeer : FrameworkElementAutomationPeer
    {
        public ToolbarStripeAutomationPeer(FrameworkElement owner) : base(owner)
        {
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
