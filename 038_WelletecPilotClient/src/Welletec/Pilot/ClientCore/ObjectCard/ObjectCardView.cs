using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.Client.ObjectCard;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// The attribute card of an object: one row a field of the card view model (its data context)
    /// with the field's caption and editor, as the card's template selectors pick them by attribute
    /// type (the calendar cards' schedule by ObjectCardItemTemplateSelector). The card scrolls
    /// when it gets less height than its fields take; a compact scroll bar is narrower (add-ins
    /// ask for it through the card's interaction).
    /// </summary>
    public class ObjectCardView : UserControl
    {
        private const double CompactScrollBarWidth = 8;

        public static readonly DependencyProperty UseCompactScrollbarProperty =
            DependencyProperty.Register(nameof(UseCompactScrollbar), typeof(bool), typeof(ObjectCardView),
                new PropertyMetadata(false, OnUseCompactScrollbarChanged));

        private readonly ScrollViewer _scrollViewer;

        public ObjectCardView()
        {
            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.SetValue(MarginProperty, new Thickness(0, 0, 0, 4));
            var caption = new FrameworkElementFactory(typeof(ContentPresenter));
            caption.SetValue(DockPanel.DockProperty, Dock.Top);
            caption.SetBinding(ContentPresenter.ContentProperty, new Binding());
            caption.SetValue(ContentPresenter.ContentTemplateSelectorProperty, new CardCaptionTemplateSelector());
            var editor = new FrameworkElementFactory(typeof(ContentPresenter));
            editor.SetBinding(ContentPresenter.ContentProperty, new Binding());
            editor.SetValue(ContentPresenter.ContentTemplateSelectorProperty, new Welletec.Pilot.Client.Controls.ObjectCard.ObjectCardItemTemplateSelector());
            row.AppendChild(caption);
            row.AppendChild(editor);

            var fields = new ItemsControl
            {
                ItemTemplate = new DataTemplate { VisualTree = row },
                Focusable = false
            };
            fields.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ViewModelCollection"));

            _scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Focusable = false,
                Content = fields
            };
            Content = _scrollViewer;
        }

        public bool UseCompactScrollbar
        {
            get { return (bool)GetValue(UseCompactScrollbarProperty); }
            set { SetValue(UseCompactScrollbarProperty, value); }
        }

        private static void OnUseCompactScrollbarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var resources = ((ObjectCardView)d)._scrollViewer.Resources;
            if ((bool)e.NewValue)
                resources[SystemParameters.VerticalScrollBarWidthKey] = CompactScrollBarWidth;
            else
                resources.Remove(SystemParameters.VerticalScrollBarWidthKey);
        }
    }
}
