/*
 * Defines the attached properties and routed event that give a TextBox mention support. Setting
 * Source on a TextBox detaches any earlier controller, then creates a MentionController and keeps
 * it in a private attached property. The other properties are plain per-element settings with
 * defaults, reached through the Get and Set accessors. IsSuggestionsOpen can only be written from
 * inside the assembly.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public static class Mentions
    {
        /// <summary>
        /// Changing Source is the only path that creates or replaces a controller. A null source
        /// just removes the current one.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(IMentionSource), typeof(Mentions),
                new PropertyMetadata(null, OnSourceChanged));

        /// <summary>
        /// Private, so only OnSourceChanged reads or writes the controller kept for each TextBox.
        /// </summary>
        private static readonly DependencyProperty ControllerProperty =
            DependencyProperty.RegisterAttached("Controller", typeof(MentionController), typeof(Mentions),
                new PropertyMetadata(null));

        /// <summary>
        /// Registered without a change callback; the collector is only stored here and read back
        /// through GetCollector.
        /// </summary>
        public static readonly DependencyProperty CollectorProperty =
            DependencyProperty.RegisterAttached("Collector", typeof(MentionCollector), typeof(Mentions),
                new PropertyMetadata(null));

        /// <summary>
        /// Read-only registration: outside code can read IsSuggestionsOpenProperty, but writing
        /// needs this key, which only the internal setter uses.
        /// </summary>
        private static readonly DependencyPropertyKey IsSuggestionsOpenKey =
            DependencyProperty.RegisterAttachedReadOnly("IsSuggestionsOpen", typeof(bool), typeof(Mentions),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsSuggestionsOpenProperty = IsSuggestionsOpenKey.DependencyProperty;

        /// <summary>
        /// By default both Enter and Tab are accepted, combined as flags.
        /// </summary>
        public static readonly DependencyProperty AcceptKeysProperty =
            DependencyProperty.RegisterAttached("AcceptKeys", typeof(MentionAcceptKeys), typeof(Mentions),
                new PropertyMetadata(MentionAcceptKeys.Enter | MentionAcceptKeys.Tab));

        /// <summary>
        /// The numeric defaults are eight items, a row height of 24, a separator height of 9, a
        /// popup width of 280 and a query length of 32. No validate callback is registered, so any
        /// value, zero or negative included, is stored as given.
        /// </summary>
        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.RegisterAttached("MaxVisibleItems", typeof(int), typeof(Mentions),
                new PropertyMetadata(8));

        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.RegisterAttached("RowHeight", typeof(double), typeof(Mentions),
                new PropertyMetadata(24.0));

        /// <summary>
        /// The default is read from the localized resources once, when this class is initialized.
        /// Later changes to the resource culture do not alter it; set the property on an element to
        /// change it there.
        /// </summary>
        public static readonly DependencyProperty NotInChatSuffixProperty =
            DependencyProperty.RegisterAttached("NotInChatSuffix", typeof(string), typeof(Mentions),
                new PropertyMetadata(Resources.AddToChatSuffix));

        public static readonly DependencyProperty SeparatorHeightProperty =
            DependencyProperty.RegisterAttached("SeparatorHeight", typeof(double), typeof(Mentions),
                new PropertyMetadata(9.0));

        public static readonly DependencyProperty PopupWidthProperty =
            DependencyProperty.RegisterAttached("PopupWidth", typeof(double), typeof(Mentions),
                new PropertyMetadata(280.0));

        public static readonly DependencyProperty MaxQueryLengthProperty =
            DependencyProperty.RegisterAttached("MaxQueryLength", typeof(int), typeof(Mentions),
                new PropertyMetadata(32));

        public static readonly DependencyProperty AllowSpaceInQueryProperty =
            DependencyProperty.RegisterAttached("AllowSpaceInQuery", typeof(bool), typeof(Mentions),
                new PropertyMetadata(true));

        public static readonly DependencyProperty InsertTrailingSpaceProperty =
            DependencyProperty.RegisterAttached("InsertTrailingSpace", typeof(bool), typeof(Mentions),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ListStyleProperty =
            DependencyProperty.RegisterAttached("ListStyle", typeof(Style), typeof(Mentions),
                new PropertyMetadata(null));

        /// <summary>
        /// Bubbles: when raised on an element, it reaches that element's handlers first and then
        /// each ancestor's handlers in turn.
        /// </summary>
        public static readonly RoutedEvent MentionInsertedEvent =
            EventManager.RegisterRoutedEvent("MentionInserted", RoutingStrategy.Bubble,
                typeof(MentionInsertedEventHandler), typeof(Mentions));

        public static IMentionSource GetSource(DependencyObject o) => (IMentionSource) o.GetValue(SourceProperty);
        public static void SetSource(DependencyObject o, IMentionSource v) => o.SetValue(SourceProperty, v);

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBox targets get a controller. On any other element, Source is stored but
            // nothing else happens.
            if (!(d is TextBox textBox)) return;

            // The old controller is detached and cleared before the new one is made, so this path
            // leaves at most one controller on a TextBox.
            var previous = (MentionController) textBox.GetValue(ControllerProperty);
            previous?.Detach();
            textBox.ClearValue(ControllerProperty);

            if (e.NewValue is IMentionSource source)
                textBox.SetValue(ControllerProperty, new MentionController(textBox, source));
        }

        public static MentionCollector GetCollector(DependencyObject o) => (MentionCollector) o.GetValue(CollectorProperty);
        public static void SetCollector(DependencyObject o, MentionCollector v) => o.SetValue(CollectorProperty, v);

        public static bool GetIsSuggestionsOpen(DependencyObject o) => (bool) o.GetValue(IsSuggestionsOpenProperty);
        /// <summary>
        /// Internal, so only code in this assembly can open or close the flag.
        /// </summary>
        internal static void SetIsSuggestionsOpen(DependencyObject o, bool v) => o.SetValue(IsSuggestionsOpenKey, v);

        public static MentionAcceptKeys GetAcceptKeys(DependencyObject o) => (MentionAcceptKeys) o.GetValue(AcceptKeysProperty);
        public static void SetAcceptKeys(DependencyObject o, MentionAcceptKeys v) => o.SetValue(AcceptKeysProperty, v);

        public static int GetMaxVisibleItems(DependencyObject o) => (int) o.GetValue(MaxVisibleItemsProperty);
        public static void SetMaxVisibleItems(DependencyObject o, int v) => o.SetValue(MaxVisibleItemsProperty, v);

        public static double GetRowHeight(DependencyObject o) => (double) o.GetValue(RowHeightProperty);
        public static void SetRowHeight(DependencyObject o, double v) => o.SetValue(RowHeightProperty, v);

        public static string GetNotInChatSuffix(DependencyObject o) => (string) o.GetValue(NotInChatSuffixProperty);
        public static void SetNotInChatSuffix(DependencyObject o, string v) => o.SetValue(NotInChatSuffixProperty, v);

        public static double GetSeparatorHeight(DependencyObject o) => (double) o.GetValue(SeparatorHeightProperty);
        public static void SetSeparatorHeight(DependencyObject o, double v) => o.SetValue(SeparatorHeightProperty, v);

        public static double GetPopupWidth(DependencyObject o) => (double) o.GetValue(PopupWidthProperty);
        public static void SetPopupWidth(DependencyObject o, double v) => o.SetValue(PopupWidthProperty, v);

        public static int GetMaxQueryLength(DependencyObject o) => (int) o.GetValue(MaxQueryLengthProperty);
        public static void SetMaxQueryLength(DependencyObject o, int v) => o.SetValue(MaxQueryLengthProperty, v);

        public static bool GetAllowSpaceInQuery(DependencyObject o) => (bool) o.GetValue(AllowSpaceInQueryProperty);
        public static void SetAllowSpaceInQuery(DependencyObject o, bool v) => o.SetValue(AllowSpaceInQueryProperty, v);

        public static bool GetInsertTrailingSpace(DependencyObject o) => (bool) o.GetValue(InsertTrailingSpaceProperty);
        public static void SetInsertTrailingSpace(DependencyObject o, bool v) => o.SetValue(InsertTrailingSpaceProperty, v);

        public static Style GetListStyle(DependencyObject o) => (Style) o.GetValue(ListStyleProperty);
        public static void SetListStyle(DependencyObject o, Style v) => o.SetValue(ListStyleProperty, v);

        /// <summary>
        /// Handlers attach only to a UIElement. For any other DependencyObject the call does
        /// nothing, and the same holds for removal.
        /// </summary>
        public static void AddMentionInsertedHandler(DependencyObject o, MentionInsertedEventHandler h)
        {
            if (o is UIElement element) element.AddHandler(MentionInsertedEvent, h);
        }

        public static void RemoveMentionInsertedHandler(DependencyObject o, MentionInsertedEventHandler h)
        {
            if (o is UIElement element) element.RemoveHandler(MentionInsertedEvent, h);
        }
    }

    public sealed class MentionInsertedEventArgs : RoutedEventArgs
    {
        public MentionInsertedEventArgs(RoutedEvent routedEvent, object source, IMentionCandidate candidate)
            : base(routedEvent, source)
        {
            Candidate = candidate;
        }

        /// <summary>
        /// Set only by the constructor; the private setter is not used anywhere else here.
        /// </summary>
        public IMentionCandidate Candidate { get; private set; }
    }
}
